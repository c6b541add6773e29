using Microsoft.AspNetCore.Builder;
using UnityEngine;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// The player as a user runs it: the stand-in server on a loopback port with a data folder of the
/// test's own, WEB_REQUEST_HOST pointing at it, the host's scene and the stand-in's frame loop.
/// </summary>
public sealed class Venue : IDisposable
{
    public readonly string data = Directory.CreateTempSubdirectory("rockola-data").FullName;
    public readonly RockolaServer server;
    public RockolaScene scene;
    readonly WebApplication app;

    /// <summary>
    /// One persistent folder serves the whole run. Each Venue clears its media folders and
    /// PlayerPrefs instead.
    /// </summary>
    static Venue() => Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", Directory.CreateTempSubdirectory("rockola-player").FullName);

    /// <summary> A venue whose player was linked to player 1 (unless linked is false); its messages list starts empty. </summary>
    public Venue(bool linked = true)
    {
        foreach (string file in Directory.GetFiles(Path.Combine(AppContext.BaseDirectory, "data"), "*", SearchOption.AllDirectories))
        {
            string copy = Path.Combine(data, Path.GetRelativePath(Path.Combine(AppContext.BaseDirectory, "data"), file));
            Directory.CreateDirectory(Path.GetDirectoryName(copy));
            File.Copy(file, copy);
        }
        // Leaves the messages list empty, so no message plays unless a test adds one.
        EditPlayers(json => json.Replace("\"120000 Bienvenida.mp3\"", ""));
        PlayerPrefs.DeleteAll();
        foreach (string folder in new[] { PlayerSettings.songsPath, PlayerSettings.adsPath, PlayerSettings.messagesPath })
        {
            if (Directory.Exists(folder)) Directory.Delete(folder, true);
        }
        if (linked)
        {
            PlayerPrefs.SetInt("Id", 1);
            PlayerPrefs.SetString("Name", "Bar La Rockola");
            PlayerPrefs.SetInt("Recurrence", 2);
        }
        // Port 0 has the system pick a free port. The bound address can be read from app.Urls only
        // after StartAsync.
        app = RockolaServer.Build(["--urls", "http://127.0.0.1:0", "--data", data, "--Logging:LogLevel:Default=Warning"], out server);
        app.StartAsync().Wait();
        Environment.SetEnvironmentVariable("WEB_REQUEST_HOST", app.Urls.First());
    }

    public AudioSource Audio => scene.rockPlayer.audioSource;

    public void EditPlayers(Func<string, string> edit)
    {
        string players = Path.Combine(data, "players.json");
        File.WriteAllText(players, edit(File.ReadAllText(players)));
    }

    /// <summary> Starts the player, as a restart does when one runs. </summary>
    public void Start()
    {
        // Destroys the previous scene's objects first, so two players never run frames at once.
        Stop();
        scene = new RockolaScene();
    }

    /// <summary> Runs frames until done holds or the seconds pass; whether it holds. </summary>
    public bool Until(Func<bool> done, double seconds = 5)
    {
        var watch = System.Diagnostics.Stopwatch.StartNew();
        do
        {
            FrameLoop.Step();
            Thread.Sleep(5);
        }
        while (!done() && watch.Elapsed.TotalSeconds < seconds);
        // Checked once more after the loop, so the result matches the state at return. The loop
        // always runs at least one frame.
        return done();
    }

    /// <summary> Starts a linked player and waits until its library is synced and reported. </summary>
    public void StartReady()
    {
        Start();
        Assert.True(Until(() => scene.rockPlayer.isReady));
    }

    void Stop()
    {
        if (scene == null) return;
        UnityEngine.Object.Destroy(scene.player);
        UnityEngine.Object.Destroy(scene.bars);
    }

    public void Dispose()
    {
        Stop();
        app.StopAsync().Wait();
    }
}
