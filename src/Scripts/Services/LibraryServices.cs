/*
 * Syncs the three local folders with the server's library for a player id. It fetches the
 * file-name lists, downloads missing files one at a time, and waits until every listed name is
 * counted. It then deletes local files the server no longer lists and reloads RockPlayer's path
 * arrays. Finally it reports completion and saves the returned player info. IsUpdated becomes true
 * at the end even if the list request fails, in which case the files already on disk are used.
 * RockPlayer polls IsUpdated and shows the two counters.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.Networking;
using System.IO;
using System.Linq;

public static class LibraryServices
{
    /*Esta variavle determina si el proceso de actualizar los archivos
    * locales coincide con los archivos actualizados del servidor.
    */
    public static bool IsUpdated { get; private set; }
    /// <summary>
    /// Increases once per listed name, whatever the outcome, so it can reach PendingDownloads and
    /// end the wait loop.
    /// </summary>
    public static int CompletedDownloads { get; private set; }
    public static int PendingDownloads { get; private set; }

    public static IEnumerator UpdateLibraries(int id = 0)
    {                
        // Reset State
        IsUpdated = false;
        CompletedDownloads = 0;
        PendingDownloads = 0;

        // Crear los directorios, si no existen
        CreateDirectoryIfNotExist(PlayerSettings.songsPath);
        CreateDirectoryIfNotExist(PlayerSettings.adsPath);
        CreateDirectoryIfNotExist(PlayerSettings.messagesPath);

        string libraryUrl = PlayerSettings.apiURL + "libraries/" + id;

        // Hacer la solicitud al servidor para obtener los nombres de archivo
        UnityWebRequest webRequest = UnityWebRequest.Get(libraryUrl);

        Debug.Log(libraryUrl);
        yield return webRequest.SendWebRequest();

        if (webRequest.result == UnityWebRequest.Result.Success)
        {
            // Obtener y parsear los nombres de los archivos            
            string jsonResponse = webRequest.downloadHandler.text;
            AudioLibrary fileNames = JsonUtility.FromJson<AudioLibrary>(jsonResponse);

            // Counts every entry, empty names included, because DownloadFiles counts those too.
            PendingDownloads = fileNames.songs.Length + fileNames.ads.Length + fileNames.messages.Length;

            //Descarga las canciones
            yield return DownloadFiles(fileNames.songs, PlayerSettings.songsURL, PlayerSettings.songsPath);
            yield return DownloadFiles(fileNames.ads, PlayerSettings.adsURL, PlayerSettings.adsPath);
            yield return DownloadFiles(fileNames.messages, PlayerSettings.messagesURL, PlayerSettings.messagesPath);

            // Esperar hasta que todos los archivos hayan sido descargados
            while (CompletedDownloads < PendingDownloads)
            {                                
                yield return null;
            }


            // Eliminar archivos locales que no existan en el servidor
            RemoveNonexistentSongs(fileNames.songs, Directory.GetFiles(PlayerSettings.songsPath));
            RemoveNonexistentSongs(fileNames.ads, Directory.GetFiles(PlayerSettings.adsPath));
            RemoveNonexistentSongs(fileNames.messages, Directory.GetFiles(PlayerSettings.messagesPath));

            //Asigna y carga los paths de archivos
            ReloadFilePaths();

            //Reporta la actualizacion del API
            yield return ReportEndUpdateLibraries();

            IsUpdated = true;

            Debug.Log("¡Librería actualizada con exito!");
        }
        else
        {
            // On failure, local files stay as they are and the player still becomes ready with
            // them.
            ReloadFilePaths();
            IsUpdated = true;
            Debug.LogError("Error en request 'UpdateLibraries': " + webRequest.error);
        }
    }

    private static IEnumerator DownloadFiles(string[] fileNames, string folderURL, string filePath)
    {        
        foreach (string fileName in fileNames)
        {
            if (!string.IsNullOrEmpty(fileName))
            {
                string fileURL = folderURL + fileName;
                string fileFullPath = Path.Combine(filePath, fileName);

                // Rejects names that resolve outside the target folder, such as "../x.mp3", and
                // counts them as done.
                if (!IsInsideFolder(filePath, fileFullPath))
                {
                    Debug.Log("Nombre de archivo no valido: " + fileName);
                    CompletedDownloads++;
                    continue;
                }

                // A file already present under the same name is kept as it is and not downloaded
                // again.
                if (File.Exists(fileFullPath))
                {                    
                    CompletedDownloads++;
                    continue;
                }
           
                UnityWebRequest webRequest = UnityWebRequest.Get(fileURL);
                yield return webRequest.SendWebRequest();

                if (webRequest.result == UnityWebRequest.Result.Success)
                {
                    byte[] fileData = webRequest.downloadHandler.data;
                    File.WriteAllBytes(fileFullPath, fileData);
                    Debug.Log("Archivo descargado: " + Path.GetFileNameWithoutExtension(fileFullPath));
                    CompletedDownloads++;
                }
                else
                {
                    Debug.Log("Error al descargar el archivo: " + fileURL + " : " + webRequest.error);
                    CompletedDownloads++;
                }
            }
            else
            {
                CompletedDownloads++;
            }
        }        
    }


    /// <summary>
    /// localSongs are full paths; only their file names are compared against the server list.
    /// </summary>
    private static void RemoveNonexistentSongs(string[] fileNames, string[] localSongs)
    {
        foreach (string localSong in localSongs)
        {
            string localSongName = Path.GetFileName(localSong);

            //Si la canción no existe en la lista atualizada, la elimina.
            if (!fileNames.Contains(localSongName))
            {
                File.Delete(localSong);
                Debug.Log("Canción eliminada: " + localSong);
            }
        }
    }

    private static bool IsInsideFolder(string folderPath, string fullPath)
    {
        // The trailing separator keeps a sibling such as "SongsOld" from matching the "Songs"
        // folder. The comparison is ordinal and case-sensitive.
        string basePath = Path.GetFullPath(folderPath).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
        return Path.GetFullPath(fullPath).StartsWith(basePath, StringComparison.Ordinal);
    }

    /// <summary> Crear el directorio, si no existe </summary>
    private static void CreateDirectoryIfNotExist(string directoryPath)
    {
        if (!Directory.Exists(directoryPath))
        {
            Directory.CreateDirectory(directoryPath);
            Debug.Log("Directorio creado: " + directoryPath);
        }
    }

    /// <summary>
    /// Requires RockPlayer.Player to be set, which happens in its Awake.
    /// </summary>
    private static void ReloadFilePaths()
    {
        RockPlayer.Player.songFilesPaths = Directory.GetFiles(PlayerSettings.songsPath);
        RockPlayer.Player.adsFilesPaths = Directory.GetFiles(PlayerSettings.adsPath);
        RockPlayer.Player.messagesFilesPaths = Directory.GetFiles(PlayerSettings.messagesPath);
    }

    private static IEnumerator ReportEndUpdateLibraries()
    {
        // Uses the stored Id rather than the id passed to UpdateLibraries.
        UnityWebRequest request = UnityWebRequest.Get(PlayerSettings.apiURL + "reportUpdated/" + PlayerPrefs.GetInt("Id"));
        yield return request.SendWebRequest();

        if(request.result == UnityWebRequest.Result.Success)
        {
            Player player = JsonUtility.FromJson<Player>(request.downloadHandler.text);

            // Saved so that RockPlayer.Update can read the refreshed name and recurrence.
            PlayerPrefs.SetString("Name", player.name);
            PlayerPrefs.SetString("City", player.city);
            PlayerPrefs.SetInt("Recurrence", player.ads_recurrence);
        }
        else
        {
            Debug.LogError("Error en request ReportEndUpdateLibraries: " + request.error);
        }
    }
}
