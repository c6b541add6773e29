/*
 * Holds a track's song name, artist name, file name and clip. The constructor splits the file name
 * on "-", so "Title-Artist" gives song "Title" and artist "Artist". A name with no hyphen gets
 * fixed placeholder names instead.
 */
using UnityEngine;
using System;

[Serializable]
public class Song
{
    private string songName;
    private string artistName;
    private string fileName;
    private AudioClip audioClip;

    public Song(string fileName, AudioClip audioClip)
    {
        this.fileName = fileName;
        string[] derivedFileNames = fileName.Split("-");

        if (derivedFileNames.Length > 1)
        {
            this.songName = derivedFileNames[0];
            this.artistName = derivedFileNames[1];
        }
        else
        {
            this.songName = "Cancion";
            this.artistName = "Artista";
        }

        this.audioClip = audioClip;
    }
}
