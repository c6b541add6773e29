/*
 * Acts as the scene's single player component and drives playback. On start, a stored Id means the
 * player was already linked, so Initialization restores settings and starts
 * LibraryServices.UpdateLibraries. Otherwise the start panel waits for LinkPlayer. Each frame,
 * once the library is updated, the loading panel is hidden and a report is sent. Whenever the play
 * toggle is on and nothing is playing, OnClipEnded chooses the next clip: a due message first,
 * then an ad after enough songs, then a queued order, then a random song.
 * RockolaServices.LoadAudio starts the chosen clip and clears choosingAudioClip.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Collections.Generic;
using System.IO;
using System.Globalization;

[RequireComponent(typeof(AudioSource))]
public class RockPlayer : MonoBehaviour
{
    /// <summary>
    /// Set in Awake; LibraryServices and RockolaServices write path lists, orders and clip state
    /// straight into this instance.
    /// </summary>
    public static RockPlayer Player { get; private set; }

    [Header("Player Info")]
    int id, recurrece;
    /// <summary>
    /// Counts random and ordered songs since the last ad. With recurrence 3, the fourth pick after
    /// an ad finds 3 &gt;= 3 and plays an ad, which resets the count to 0.
    /// </summary>
    int songCounter;
    /// <summary>
    /// choosingAudioClip blocks a second pick on later frames while a clip loads. isReady makes the
    /// post-update block in Update run once. reported limits the near-end report to once per song.
    /// </summary>
    public bool choosingAudioClip, isReady, reported;
    /// <summary>
    /// Index of the last message chosen by CheckMessages; -1 means none yet, so the first message
    /// in its window still counts as new.
    /// </summary>
    public int msgIndex = -1;
    public AudioSource audioSource;
    /// <summary>
    /// Full local paths of ordered songs, appended by RockolaServices.ReportPlayed and consumed
    /// from index 0.
    /// </summary>
    public List<string> orderList = new List<string>();

    [Header("AudioClip File paths lists")]
    public string[] songFilesPaths;
    public string[] adsFilesPaths;
    public string[] messagesFilesPaths;

    [Header("UI Player Elements")]
    [SerializeField] Slider volumeSlider;
    [SerializeField] Toggle playBtn, pauseBtn;
    [SerializeField] TMP_Text versionText;
    [SerializeField] Image logoImage;

    [Header("UI Screen Elements")]
    [SerializeField] TMP_Text songName;
    [SerializeField] TMP_Text artistName, songTimer, playerName, currentTime;

    [Header("UI PopUps")]
    [SerializeField] RectTransform startPanel;
    [SerializeField] RectTransform loadingPanel;
    [SerializeField] TMP_Text debugText, loadingText;

    #region MonoBehaviours

    private void Awake()
    {
        if (Player != null && Player != this)
        {
            // Removes only this component, not its GameObject.
            Destroy(this);
        }
        else
        {
            Player = this;
        }                       

        versionText.text = "Version " + Application.version;

        // Every Unity log line goes to HandleLog, which also refreshes the download counter on the
        // loading panel.
        Application.logMessageReceived += HandleLog;
    }

    private void Start()
    {
        audioSource = GetComponent<AudioSource>();

        // The Id key is written by RockolaServices.LinkPlayer, so its presence means this player
        // was linked before.
        if (PlayerPrefs.HasKey("Id"))
        {
            Initialization();
        }
        else
        {
            // Stores a default volume on first run so that Initialization can read it into the
            // slider later.
            PlayerPrefs.SetFloat("Volume",0.6f);
            startPanel.gameObject.SetActive(true);
        }
    }

    private void Update()
    {
        currentTime.text = System.DateTime.Now.ToString("HH:mm:ss");

        // Runs once per library update. UpdateLibraries sets IsUpdated false, and
        // RockPlayer.UpdateLibraries clears isReady, so this block fires again after each refresh.
        // Name and Recurrence are re-read because ReportEndUpdateLibraries may have rewritten
        // them.
        if (PlayerPrefs.HasKey("Id") && LibraryServices.IsUpdated && !isReady)
        {
            loadingPanel.gameObject.SetActive(false);
            playerName.text = PlayerPrefs.GetString("Name");
            recurrece = PlayerPrefs.GetInt("Recurrence");
            StartCoroutine(RockolaServices.ReportPlayed());
            isReady = true;
        }

        if (playBtn.isOn && audioSource.isPlaying)
        {
            SongTimer();
        }

        // Reports a clip once it is within 10 s of its end; for a 200 s clip that is at 190 s.
        // Only random and ordered songs reset reported, so ads and messages leave it unchanged.
        if (!reported && audioSource.isPlaying && audioSource.time >= (audioSource.clip.length - 10f))
        {
            StartCoroutine(RockolaServices.ReportPlayed());
            reported = true;
        }

        // This also catches the first frame after start, when no clip has played yet.
        if (playBtn.isOn && !audioSource.isPlaying)
        {
            OnClipEnded();
        }
    }  

    #endregion

    void Initialization()
    {
        id = PlayerPrefs.GetInt("Id");
        playerName.text = PlayerPrefs.GetString("Name");
        recurrece = PlayerPrefs.GetInt("Recurrence");
        volumeSlider.value = PlayerPrefs.GetFloat("Volume");

        loadingPanel.gameObject.SetActive(true);
        // StartCoroutine runs the body up to its first yield at once, so IsUpdated is already
        // false when Update next checks it.
        StartCoroutine(LibraryServices.UpdateLibraries(id));
    }

    #region Buttons Actions In the Player

    /// <summary>
    /// Play / Pause Toggle
    /// </summary>
    public void PlayToogle()
    {
        if (!audioSource.isPlaying) 
        {
            audioSource.Play();
            print("Play");
        }
        else
        {
            audioSource.Pause();
            print("Pause");
        }
    }

    /// <summary>
    /// Call function to update the libraries from the server
    /// </summary> 
    public void UpdateLibraries()
    {
        loadingPanel.gameObject.SetActive(true);
        StartCoroutine(LibraryServices.UpdateLibraries(PlayerPrefs.GetInt("Id")));
        // Clearing isReady lets Update hide the loading panel and re-read settings when the new
        // update finishes.
        isReady = false;
        print("Start Update Libraries");
    }

    ///Ir al enlace de ayuda
    public void Help()
    {
        Application.OpenURL("https://wa.me/15550100000");
        print("Go to help");
    }

    #endregion

    #region Settings
    public void SetVolume (Slider slider)
    {
        PlayerPrefs.SetFloat("Volume", slider.value);

        print("Change Volume to : " + PlayerPrefs.GetFloat("Volume"));
    }

    public void LinkPlayer(TMP_InputField inputCode)
    {
        startPanel.gameObject.SetActive(false);
        loadingPanel.gameObject.SetActive(true);

        // Both coroutines use the typed code as the player id. The ready block in Update also
        // needs the Id key, which only a successful LinkPlayer stores.
        StartCoroutine(RockolaServices.LinkPlayer(int.Parse(inputCode.text)));
        StartCoroutine(LibraryServices.UpdateLibraries(int.Parse(inputCode.text)));
    }

    [ContextMenu("Borrar Player Prefs")]
    public void ResetPlayerPrefs()
    {
        PlayerPrefs.DeleteAll();
        print("Borradas Player Prefs");
    }
    #endregion

    #region OrdersFunctions

    /// <summary>
    /// Accion cuando termina el audioclip
    /// </summary>
    private void OnClipEnded()
    {
        // Priority order is messages, then ads, then ordered songs, then random songs; a pick is
        // made only once per clip.
        if (!choosingAudioClip)
        {
            if (CheckMessages())
            {
                print("Has Messages");
                PlayMessage();
            }
            else if(recurrece != 0 && adsFilesPaths.Length != 0 && songCounter >= recurrece)
            {
                print("Has Ads");
                PlayAdvertising();
            }
            else if (orderList.Count > 0)
            {
                print("Has Orders");
                PlayOrderSong();
            }
            else if (songFilesPaths.Length != 0)
            {
                print("In Randon Mode");
                PlayRandomSong();
            }
            else
            {
                print("No files to play");
            }

            choosingAudioClip = true;
        }
    }

    /// <summary>
    /// Message file names start with a HHmmss time, so "143000..." means today at 14:30:00 and is
    /// live until 14:36:00. The scan stops at the first message whose window contains now. It
    /// returns true only if that index differs from msgIndex, so each message plays once per
    /// window.
    /// </summary>
    private bool CheckMessages()
    {
        if(messagesFilesPaths.Length > 0)
        {
            for (int i = 0; i < messagesFilesPaths.Length; i++)
            {
                string fileName = Path.GetFileName(messagesFilesPaths[i]);
                System.DateTime messageTime = System.DateTime.ParseExact(
                   $"{fileName.Substring(0, 2)}:{fileName.Substring(2, 2)}:{fileName.Substring(4, 2)}",
                   "HH:mm:ss",
                   CultureInfo.InvariantCulture);

                System.DateTime messageTimePlus6 = messageTime.AddMinutes(6);

                if (System.DateTime.Now >= messageTime && System.DateTime.Now <= messageTimePlus6)
                {
                    if(msgIndex != i)
                    {
                        msgIndex = i;
                        return true;
                    }                    
                    return false;
                }                                
            }
        }
        return false;
    }

    private void PlayRandomSong()
    {
        // Random.Range with int bounds excludes the upper bound, so every index is a valid one.
        string filePath = songFilesPaths[Random.Range(0, songFilesPaths.Length)];
        string fileName = Path.GetFileNameWithoutExtension(filePath);

        SetSongName(fileName);
        StartCoroutine(RockolaServices.LoadAudio(filePath));
        // With no file name, the report sends song and order ids of 0.
        StartCoroutine(RockolaServices.ReportPlayed());
        reported = false;
        songCounter += 1;
    }

    private void PlayOrderSong()
    {
        string filePath = orderList[0];
        string fileName = Path.GetFileName(filePath);

        SetSongName(Path.GetFileNameWithoutExtension(filePath));
        StartCoroutine(RockolaServices.LoadAudio(filePath));
        // Passes the name with its extension, which is what Order.file is compared against.
        StartCoroutine(RockolaServices.ReportPlayed(fileName));
        reported = false;
        songCounter += 1;

        // Removed after loading starts, so the next order becomes the front.
        orderList.RemoveAt(0);
    }

    private void PlayAdvertising()
    {
        string filePath = adsFilesPaths[Random.Range(0, adsFilesPaths.Length)];
        string fileName = Path.GetFileName(filePath);

        SetSongName(fileName);
        StartCoroutine(RockolaServices.LoadAudio(filePath));
        // An ad restarts the song count toward the next ad.
        songCounter = 0;
    }

    private void PlayMessage()
    {
        // msgIndex was set by CheckMessages just before this call.
        string filePath = messagesFilesPaths[msgIndex];
        string fileName = Path.GetFileName(filePath);

        SetSongName(fileName);
        StartCoroutine(RockolaServices.LoadAudio(filePath));
    }

    #endregion

    #region UI Functions

    private void HandleLog(string logString, string stackTrace, LogType type)
    {
        debugText.text += logString + "\n";
        // Shows the counters that LibraryServices updates, refreshed whenever anything is logged.
        loadingText.text = $"... Loading ({LibraryServices.CompletedDownloads}/{LibraryServices.PendingDownloads})...\n";
    }

    /// <summary>
    /// Songtimer function shows the time of the song in the UI
    /// </summary>
    void SongTimer()
    {
        float time = audioSource.time;
        int minutes, seconds;
        // For 125.7 s: (int)125 / 60 = 2 and 125 - 120 = 5, shown as "02:05".
        minutes = (int)time / 60;
        seconds = (int)time - 60 * minutes;

        float duration = audioSource.clip.length;
        int clipMinutes, clipSeconds;
        clipMinutes = (int)duration/60;
        clipSeconds = (int) duration - 60 * clipMinutes;
        
        songTimer.text = string.Format ("{0:00}:{1:00}", minutes, seconds) + "/" + string.Format ("{0:00}:{1:00}", clipMinutes, clipSeconds);
    }

    private void SetSongName(string fileName)
    {
        // "Song - Artist" splits into song and artist. A name without " - " becomes the song, with
        // an empty artist. Ads and messages pass their extension along.
        string[] derivedFileNames = fileName.Split(" - ");
        if (derivedFileNames.Length > 1)
        {
            songName.text = derivedFileNames[0];
            artistName.text = derivedFileNames[1];
        }
        else
        {
            songName.text = derivedFileNames[0];
            artistName.text = string.Empty;
        }
        
    }

    #endregion
}
