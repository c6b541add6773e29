/*
 * Holds player data parsed from the server's JSON replies.
 */
using System;

[Serializable]
public class Player
{
    public int id;
    public string name;
    public string address;
    public string city;
    public int ads_recurrence;
}
