/*
 * Loads every file in the three local folders as MPEG AudioClips into separate lists, one file at
 * a time. It counts each attempt in CompletedLoads against PendingLoads and sets isPlaylistUpdate
 * once all are counted.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.Networking;

public static class PlaylistServices
{
    private static string[] songFilesPaths;
    private static string[] adsFilesPaths;
    private static string[] messagesFilesPaths;
    private static List<AudioClip> songClips;
    private static List<AudioClip> adsClips;
    private static List<AudioClip> messagesClips;

    public static bool isPlaylistUpdate { get; private set; }
    public static int CompletedLoads { get; private set; }
    public static int PendingLoads { get; private set; }

    public static IEnumerator UpdatePlaylist()
    {
        isPlaylistUpdate = false;
        CompletedLoads = 0;
        PendingLoads = 0;

        songFilesPaths = Directory.GetFiles(PlayerSettings.songsPath);
        adsFilesPaths = Directory.GetFiles(PlayerSettings.adsPath);
        messagesFilesPaths = Directory.GetFiles(PlayerSettings.messagesPath);
        // Total file count, which the wait loop compares against the number of attempts.
        PendingLoads = songFilesPaths.Length + adsFilesPaths.Length + messagesFilesPaths.Length;

        songClips = new List<AudioClip>();
        adsClips = new List<AudioClip>();
        messagesClips = new List<AudioClip>();
        yield return LoadClips(songClips, songFilesPaths);
        yield return LoadClips(adsClips, adsFilesPaths);
        yield return LoadClips(messagesClips, messagesFilesPaths);

        // The loads above already ran in sequence, so this loop normally exits at once.
        while (CompletedLoads < PendingLoads)
        {

            yield return null;
        }

        isPlaylistUpdate = true;
        Debug.Log("¡Playlist cargado con exito!");
        yield return null;
    }

    private static IEnumerator LoadClips(List<AudioClip> list, string[] filePaths)
    {
        foreach (string filePath in filePaths)
        {
            string fileName = Path.GetFileName(filePath);
            // Builds a file URI from the local path for the web request.
            string uri = $"file:///{filePath}";

            // Every file is decoded as MPEG, whatever its extension.
            UnityWebRequest www = UnityWebRequestMultimedia.GetAudioClip(uri, AudioType.MPEG);
            yield return www.SendWebRequest();

            if (www.result == UnityWebRequest.Result.Success)
            {
                AudioClip clip = DownloadHandlerAudioClip.GetContent(www);
                clip.name = fileName;
                list.Add(clip);
                CompletedLoads++;
            }
            else
            {
                Debug.Log("Error loading Clip file: " + www.error);
                // Failures are counted too, so a bad file cannot stall the wait loop.
                CompletedLoads++;
            }
        }
    }

}
