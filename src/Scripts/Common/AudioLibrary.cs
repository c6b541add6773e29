/*
 * Holds the song, ad and message file-name lists parsed from the library JSON.
 */
using System;

[Serializable]
public class AudioLibrary
{
    public string[] songs;
    public string[] ads;
    public string[] messages;
}
