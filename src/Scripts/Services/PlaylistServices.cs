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
        PendingLoads = songFilesPaths.Length + adsFilesPaths.Length + messagesFilesPaths.Length;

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
            string uri = $"file:///{filePath}";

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
            }
        }
    }

}
