/*
 * Holds the server base, API and upload-folder addresses as constants. It also builds the local
 * Songs, Ads and Messages folder paths under Application.persistentDataPath. LibraryServices and
 * PlaylistServices read these to decide where to download from and where files live.
 */
using UnityEngine;
using System.IO;

public class PlayerSettings : MonoBehaviour
{
    public const string baseURL = "https://player.example/public/";
    public const string apiURL = "https://player.example/public/api/";
    public const string songsURL = "https://player.example/public/uploads/songs/";
    public const string adsURL = "https://player.example/public/uploads/ads/";
    public const string messagesURL = "https://player.example/public/uploads/messages/";

    public static string librariesPath = Application.persistentDataPath;
    public static string songsPath = Path.Combine(librariesPath, "Songs");
    public static string adsPath = Path.Combine(librariesPath, "Ads");
    public static string messagesPath = Path.Combine(librariesPath, "Messages");
}
