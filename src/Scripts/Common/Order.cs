/*
 * Holds one server-side order: its id, the requested song id and that song's file name.
 */
using UnityEngine;
using System;

[Serializable]
public class Order
{
    public int id;
    public int song_id;
    public string file;

    public Order(int id, int song_id, string file)
    {
        this.id = id;
        this.song_id = song_id;
        this.file = file;
    }
}
