// The host's part of the player, which Unity does for a real build: it builds the scene that the
// scripts expect, runs the frame loop about 30 times a second and turns each typed line into one
// user action on the screen's controls (see RockolaScene.Command).
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Reflection;
using System.Threading;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

// Console input is read on its own thread into a BlockingCollection, so the main thread never
// waits on typing. Each pass of the main loop steps one engine frame, then hands every queued line
// to RockolaScene.Command and stops when it returns false. The scene's constructor adds every
// component and writes RockPlayer's private fields before the first Step, so nothing in the scene
// has run by then.
var lines = new BlockingCollection<string>();
// IsBackground lets the process exit while this thread is still blocked in ReadLine.
new Thread(() =>
{
    for (string line; (line = Console.ReadLine()) != null;) lines.Add(line);
    // ReadLine gives null at end of input, and the queued quit then ends the main loop just as a
    // typed quit does.
    lines.Add("quit");
}) { IsBackground = true }.Start();

var scene = new RockolaScene();
Console.WriteLine("Commands: link CODE, play, pause, volume X, update, help, reset, screen, quit");
while (true)
{
    // The frame runs before the commands, so on the first pass Awake and Start of every component
    // run before any command reaches RockPlayer.
    FrameLoop.Step();
    // TryTake drains without waiting, so all lines typed since the last frame run in this one
    // frame, in order.
    while (lines.TryTake(out string line))
    {
        if (!scene.Command(line)) return;
    }
    // 33 ms per pass gives about 30 frames a second; time spent in Step and the commands comes on
    // top, so the real rate is a little lower.
    Thread.Sleep(33);
}

/// <summary> The scene that the player's build loads: its objects, components and serialized fields. </summary>
public class RockolaScene
{
    public readonly GameObject player, bars;
    public readonly RockPlayer rockPlayer;
    public readonly Slider volume;
    public readonly Toggle play, pause;
    public readonly TMP_Text version, song, artist, timer, playerName, clock, debug, loading;
    public readonly Image logo;
    public readonly RectTransform startPanel, loadingPanel;
    public readonly TMP_InputField code;

    public RockolaScene()
    {
        player = new GameObject("RockPlayer");
        player.AddComponent<AudioSource>();
        rockPlayer = player.AddComponent<RockPlayer>();
        player.AddComponent<VisualizerManager>();
        player.AddComponent<AudioVisualiation>();

        volume = UI<Slider>("VolumeSlider");
        play = UI<Toggle>("PlayButton");
        pause = UI<Toggle>("PauseButton");
        version = UI<TMP_Text>("VersionText");
        song = UI<TMP_Text>("SongName");
        artist = UI<TMP_Text>("ArtistName");
        timer = UI<TMP_Text>("SongTimer");
        playerName = UI<TMP_Text>("PlayerName");
        clock = UI<TMP_Text>("CurrentTime");
        debug = UI<TMP_Text>("DebugText");
        loading = UI<TMP_Text>("LoadingText");
        logo = UI<Image>("Logo");
        startPanel = UI<RectTransform>("StartPanel");
        loadingPanel = UI<RectTransform>("LoadingPanel");
        code = UI<TMP_InputField>("CodeInput");
        // The code input becomes a child of the start panel; the panels start hidden, and Screen
        // reports their activeSelf.
        code.transform.parent = startPanel;
        startPanel.gameObject.SetActive(false);
        loadingPanel.gameObject.SetActive(false);

        // RockPlayer's [SerializeField] fields, as the scene's serializer sets them.
        foreach (var (field, value) in new (string, object)[] {
            ("volumeSlider", volume), ("playBtn", play), ("pauseBtn", pause), ("versionText", version), ("logoImage", logo),
            ("songName", song), ("artistName", artist), ("songTimer", timer), ("playerName", playerName), ("currentTime", clock),
            ("startPanel", startPanel), ("loadingPanel", loadingPanel), ("debugText", debug), ("loadingText", loading) })
        {
            // GetField gives null for a name that RockPlayer does not declare as a non-public
            // instance field, and SetValue then throws, so the scene cannot be built after such a
            // field is renamed.
            typeof(RockPlayer).GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(rockPlayer, value);
        }

        bars = new GameObject("Bars");
        // Setting the prefab after AddComponent is early enough, since Awake and Start of
        // InstanciateBars wait for the next Step.
        bars.AddComponent<InstanciateBars>()._soundBarPrefab = new GameObject("SoundBar");
    }

    /// <summary>
    /// Each UI element is a root GameObject of its own with the one component.
    /// </summary>
    static T UI<T>(string name) where T : Component => new GameObject(name).AddComponent<T>();

    /// <summary> One user action, as typed; false on quit. </summary>
    public bool Command(string line)
    {
        // A count of 2 keeps everything after the first space as one argument, so a link code may
        // contain spaces; an empty line gives words[0] as "" and goes to the default case.
        string[] words = line.Trim().Split(' ', 2);
        switch (words[0])
        {
            case "link":
                // With no argument the input is set to "", and LinkPlayer still runs with it.
                code.text = words.Length > 1 ? words[1] : "";
                rockPlayer.LinkPlayer(code);
                break;
            case "play":
                Switch(play, pause);
                break;
            case "pause":
                Switch(pause, play);
                break;
            case "volume":
                // volume with no number throws IndexOutOfRangeException, and text that is not a
                // number throws FormatException; nothing here catches them. InvariantCulture makes
                // "0.5" parse the same under any locale.
                volume.value = float.Parse(words[1], System.Globalization.CultureInfo.InvariantCulture);
                // The slider is set first because SetVolume is handed the slider itself, as a UI
                // callback would be.
                rockPlayer.SetVolume(volume);
                break;
            case "update":
                rockPlayer.UpdateLibraries();
                break;
            case "help":
                rockPlayer.Help();
                break;
            case "reset":
                rockPlayer.ResetPlayerPrefs();
                break;
            case "screen":
                Console.WriteLine(Screen());
                break;
            case "quit":
                return false;
            default:
                Console.WriteLine("Unknown command: " + line);
                break;
        }
        return true;
    }

    /// <summary> The play and pause toggles: switching one on turns the other off and calls PlayToogle once. </summary>
    void Switch(Toggle on, Toggle off)
    {
        // Typing play twice: the second call finds play.isOn true and returns, so PlayToogle runs
        // only when the state really changes.
        if (on.isOn) return;
        on.isOn = true;
        off.isOn = false;
        rockPlayer.PlayToogle();
    }

    /// <summary> What the screen shows. </summary>
    public string Screen()
    {
        // MaxBy gives null while Bars has no children, and the ?. below then prints an empty name
        // and scale.
        Transform tallest = bars.transform.Cast<Transform>().MaxBy(b => b.localScale.y);
        // Only the last 8 lines of the debug text are shown; null text counts as empty.
        return string.Join("\n",
            $"[{(startPanel.gameObject.activeSelf ? "link panel shown" : "link panel hidden")}] [{(loadingPanel.gameObject.activeSelf ? "loading panel shown" : "loading panel hidden")}]",
            $"{version.text} | {playerName.text} | {clock.text} | volume {volume.value}",
            $"Song: {song.text} | Artist: {artist.text} | {timer.text} | {(play.isOn ? "play" : pause.isOn ? "pause" : "stopped")}",
            $"Loading: {loading.text?.Trim()}",
            "Bands: " + string.Join(" ", VisualizerManager._singleton._freqBand.Select(b => b.ToString("0.000"))),
            $"Tallest bar: {tallest?.gameObject.name} ({tallest?.localScale.y:0.0})",
            "Log:\n" + string.Join("\n", (debug.text ?? "").TrimEnd().Split('\n').TakeLast(8)));
    }
}
