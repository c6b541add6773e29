/*
 * Handles the player's calls to the API and local clip loading. LinkPlayer looks up a player by
 * code and stores its id, name, city and ad recurrence in PlayerPrefs. ReportPlayed reports a
 * play, attaching song and order ids when the file matches a remembered order. It may start a
 * library update and queues any returned orders whose files exist locally. LoadAudio loads a local
 * clip, starts it and clears RockPlayer's choosingAudioClip.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Networking;
using System.Collections.Generic;
using System.IO;


public static class RockolaServices
{    
    public static IEnumerator LinkPlayer(int inputCode)
    {
        UnityWebRequest webRequest = UnityWebRequest.Get(PlayerSettings.apiURL + "playerInfo/" + inputCode);        
        yield return webRequest.SendWebRequest();

        if (webRequest.result == UnityWebRequest.Result.Success)
        {
            Player player = JsonUtility.FromJson<Player>(webRequest.downloadHandler.text);

            PlayerPrefs.SetInt("Id", player.id);
            PlayerPrefs.SetString("Name", player.name);
            PlayerPrefs.SetString("City", player.city);
            PlayerPrefs.SetInt("Recurrence", player.ads_recurrence);
        }
        else
        {
            Debug.LogError("Error en request 'LinkPlayer': " + webRequest.error);
        }
    }

    /// <summary>
    /// Orders from earlier replies, kept so a later report of their file can send the matching song
    /// and order ids.
    /// </summary>
    private static readonly List<Order> PendingOrders = new();

    /// <summary> reporta a la api si una Cancion pedida por el cliente se reprodujo  </summary>
    /// <param name="fileName">nombre del archivo reproducido</param>
    public static IEnumerator ReportPlayed(string fileName = null)
    {

        var songId = 0;
        var orderId = 0;

        if (fileName != null)
        {
            // Takes the first pending order with this file name and removes it, so its ids are
            // sent only once.
            int orderInPendings = PendingOrders.FindIndex(order => order.file == fileName);
            if (orderInPendings != -1)
            {
                songId = PendingOrders[orderInPendings].song_id;
                orderId = PendingOrders[orderInPendings].id;
                PendingOrders.RemoveAt(orderInPendings);
            }
        }

        // Without a matching order, both ids stay 0, giving report/{id}/0/0.
        UnityWebRequest request = UnityWebRequest.Get($"{PlayerSettings.apiURL}report/{PlayerPrefs.GetInt("Id")}/{songId}/{orderId}");
        var debug = $"{PlayerSettings.apiURL}report/{PlayerPrefs.GetInt("Id")}/{songId}/{orderId}";

        yield return request.SendWebRequest();

        if (request.result == UnityWebRequest.Result.Success)
        {
            Debug.Log("Reporte Exitoso: " + debug);

            Report reply = JsonUtility.FromJson<Report>(request.downloadHandler.text);

            // The flag arrives as a string and only "1" starts a refresh.
            if(reply.requiresUpdate == "1")
            {
                RockPlayer.Player.UpdateLibraries();
            }

            foreach (Order order in reply.orders)
            {
                // Matches the order's file name against local song paths and queues the full path,
                // skipping a path that is already queued.
                foreach (string file in RockPlayer.Player.songFilesPaths)
                {
                    var songFileName = Path.GetFileName(file);
                    if (songFileName == order.file && !RockPlayer.Player.orderList.Contains(file))
                    {
                        RockPlayer.Player.orderList.Add(file);
                        Debug.Log("Asignando: " + songFileName + " = " + order.file + "pending list" + PendingOrders);
                    }
                }                
                if (!PendingOrders.Contains(order))
                {
                    PendingOrders.Add(order);
                }
                Debug.Log("Order ID:" + order.id + " | Song ID:" + order.song_id + " | file :" + order.file);
            }
        }
        else
        {
            Debug.Log("Error en reportar :" + debug + " : " + request.error);
        }

    }

    /// <summary> Method for loading the file </summary>   
    /// <param name="filePath">path del archivo</param>
    public static IEnumerator LoadAudio(string filePath)
    {        
        string fileName = Path.GetFileName(filePath);

        // Passes the local path straight to the request.
        UnityWebRequest audioRequest = UnityWebRequestMultimedia.GetAudioClip(filePath, AudioType.MPEG);
        yield return audioRequest.SendWebRequest();

        if (audioRequest.result == UnityWebRequest.Result.Success)
        {
            AudioClip audioClip = DownloadHandlerAudioClip.GetContent(audioRequest);
            audioClip.name = fileName;

            // Replaces the clip and plays it; clearing choosingAudioClip lets OnClipEnded pick
            // again when this clip ends.
            RockPlayer.Player.audioSource.clip = audioClip;
            RockPlayer.Player.audioSource.Play();
            RockPlayer.Player.choosingAudioClip = false;

            // Lets Unity free assets that are no longer referenced, such as the clip just
            // replaced.
            Resources.UnloadUnusedAssets();            
        }
        else
        {
            Debug.Log("Error cargando el archivo de audio: " + audioRequest.error);
        }
    }
}
