using UnityEngine;

/// <summary> The player as a user runs it, with the error paths that it rests on. </summary>
public class RockolaPlayerTests
{
    /// <summary>
    /// Counts only files directly in the folder, not in subfolders.
    /// </summary>
    static int Files(string folder) => Directory.GetFiles(folder).Length;

    /// <summary> The clips that start playing, in order, until count have. </summary>
    static List<string> Played(Venue venue, int count)
    {
        // Polls frames for up to 10 seconds, so the list can come back shorter than count; callers
        // index into it and assert on it.
        var played = new List<string>();
        AudioClip last = null;
        venue.Until(() =>
        {
            // A clip counts when the source plays and its clip object differs from the last one
            // seen, so two plays in a row of the same object count once.
            if (venue.Audio.isPlaying && venue.Audio.clip != last) played.Add((last = venue.Audio.clip).name);
            return played.Count >= count;
        }, 10);
        return played;
    }

    [Fact]
    public void FirstStartLinksByCodeAndSyncsThatPlayer()
    {
        using var venue = new Venue(linked: false);
        venue.Start();
        Assert.True(venue.Until(() => venue.scene.startPanel.gameObject.activeSelf));

        // Code 1 is the id the server looks up in players.json; an unlinked venue has no Id stored
        // yet.
        venue.scene.Command("link 1");

        Assert.True(venue.Until(() => venue.scene.rockPlayer.isReady));
        Assert.Equal(1, PlayerPrefs.GetInt("Id"));
        Assert.Equal("Bar La Rockola", PlayerPrefs.GetString("Name"));
        Assert.Equal("Bogotá", PlayerPrefs.GetString("City"));
        Assert.Equal(2, PlayerPrefs.GetInt("Recurrence"));
        Assert.Equal(3, Files(PlayerSettings.songsPath));
        Assert.False(venue.scene.startPanel.gameObject.activeSelf);
        Assert.Equal("Bar La Rockola", venue.scene.playerName.text);

        venue.scene.Command("play");
        // With recurrence 2 the order is song, song, ad, so the third clip to start is the ad.
        Assert.Equal("Anuncio.mp3", Played(venue, 3)[2]);
    }

    [Fact]
    public void UnknownCodeLogsTheErrorAndStoresNothing()
    {
        using var venue = new Venue(linked: false);
        venue.Start();
        Assert.True(venue.Until(() => venue.scene.startPanel.gameObject.activeSelf));

        venue.scene.Command("link 99");

        // Code 99 matches no player, so the server's WithPlayer answers 404 and that status
        // reaches the on-screen log.
        Assert.True(venue.Until(() => venue.scene.debug.text.Contains("Error en request 'LinkPlayer': HTTP/1.1 404")));
        Assert.False(PlayerPrefs.HasKey("Id"));
        Assert.False(PlayerPrefs.HasKey("Name"));
    }

    [Fact]
    public void LaterStartRestoresNameSyncsHidesLoadingAndReports()
    {
        using var venue = new Venue();

        venue.StartReady();

        Assert.Equal("Bar La Rockola", venue.scene.playerName.text);
        Assert.False(venue.scene.loadingPanel.gameObject.activeSelf);
        Assert.False(venue.scene.startPanel.gameObject.activeSelf);
        Assert.Equal(3, Files(PlayerSettings.songsPath));
        // Song 0 and order 0 mark a report with nothing played and no order; the route removes no
        // order and still replies.
        Assert.True(venue.Until(() => venue.server.Received.Contains("/public/api/report/1/0/0")));

        // With the server out of reach, the next start plays the library it keeps.
        Environment.SetEnvironmentVariable("WEB_REQUEST_HOST", "http://127.0.0.1:1");
        // Port 1 on loopback refuses the connection, yet the player still gets ready and plays
        // from the files the first start synced.
        venue.StartReady();
        venue.scene.Command("play");
        Assert.True(venue.Until(() => venue.Audio.isPlaying));
    }

    [Fact]
    public void SyncDownloadsMissingKeepsPresentAndDeletesUnlisted()
    {
        using var venue = new Venue();
        Directory.CreateDirectory(PlayerSettings.songsPath);
        string unlisted = Path.Combine(PlayerSettings.songsPath, "Vieja - Nadie.mp3");
        string present = Path.Combine(PlayerSettings.songsPath, "Rock - Los Tonos.mp3");
        File.WriteAllText(unlisted, "old");
        File.WriteAllText(present, "kept");
        // Changing ads_recurrence on the server checks that sync stores the server's value, not
        // the one Venue preset.
        venue.EditPlayers(json => json.Replace("\"ads_recurrence\": 2", "\"ads_recurrence\": 3"));

        venue.StartReady();

        Assert.False(File.Exists(unlisted));
        Assert.Equal("kept", File.ReadAllText(present));
        // Three songs: the present file kept as is, the missing ones downloaded, the unlisted one
        // deleted.
        Assert.Equal(3, venue.scene.rockPlayer.songFilesPaths.Length);
        Assert.Single(venue.scene.rockPlayer.adsFilesPaths);
        Assert.Equal(3, PlayerPrefs.GetInt("Recurrence"));
    }

    [Fact]
    public void UpdateSkipsNamesLeavingTheFolderAndFilesMissingOnTheServer()
    {
        using var venue = new Venue();
        venue.StartReady();
        // Swaps one entry for a name climbing out of the folder, a name with no upload, an empty
        // string, a null and the original entry.
        venue.EditPlayers(json => json.Replace("\"Rock - Los Tonos.mp3\"", "\"../Fuera.mp3\", \"Falta.mp3\", \"\", null, \"Rock - Los Tonos.mp3\""));

        venue.scene.Command("update");

        Assert.True(venue.Until(() => venue.scene.rockPlayer.isReady));
        Assert.Contains("Nombre de archivo no valido: ../Fuera.mp3", venue.scene.debug.text);
        Assert.DoesNotContain("/public/uploads/Fuera.mp3", venue.server.Received);
        Assert.False(File.Exists(Path.Combine(PlayerSettings.librariesPath, "Fuera.mp3")));
        // The name without an upload is still requested; the server answers 404 and the library
        // keeps its other three songs.
        Assert.Contains("/public/uploads/songs/Falta.mp3", venue.server.Received);
        Assert.Equal(3, Files(PlayerSettings.songsPath));
        Assert.False(venue.scene.loadingPanel.gameObject.activeSelf);
    }

    [Fact]
    public void ReportReplyRequiringUpdateSyncsTheChangedLibrary()
    {
        using var venue = new Venue();
        venue.StartReady();
        // Copies an existing upload so the server can serve the new name.
        File.Copy(Path.Combine(venue.data, "uploads", "songs", "Rock - Los Tonos.mp3"), Path.Combine(venue.data, "uploads", "songs", "Nueva - Otra.mp3"));
        venue.EditPlayers(json => json.Replace("\"Rock - Los Tonos.mp3\"", "\"Rock - Los Tonos.mp3\", \"Nueva - Otra.mp3\""));

        // players.json changed after the last reportUpdated, so the server's serialized library no
        // longer matches and a report reply carries requiresUpdate "1".
        venue.scene.Command("play");

        Assert.True(venue.Until(() => venue.scene.rockPlayer.songFilesPaths.Length == 4));
        Assert.True(File.Exists(Path.Combine(PlayerSettings.songsPath, "Nueva - Otra.mp3")));
    }

    [Fact]
    public void PlayShowsSongArtistAndTimerAndPauseThenPlayResumes()
    {
        using var venue = new Venue();
        venue.StartReady();

        venue.scene.Command("play");

        Assert.True(venue.Until(() => venue.Audio.isPlaying && venue.Audio.time > 0.3f));
        Assert.Equal(venue.Audio.clip.name, $"{venue.scene.song.text} - {venue.scene.artist.text}.mp3");
        // Elapsed time still under one second, shown against the clip's length.
        Assert.Matches(@"^00:00/00:01$", venue.scene.timer.text);

        venue.scene.Command("pause");
        AudioClip clip = venue.Audio.clip;
        float pausedAt = venue.Audio.time;
        // The condition never holds, so this just runs frames for 0.3 seconds.
        venue.Until(() => false, 0.3);
        Assert.False(venue.Audio.isPlaying);
        Assert.Same(clip, venue.Audio.clip);

        venue.scene.Command("play");
        Assert.True(venue.Audio.isPlaying);
        // Pause kept the offset and set paused, so Play goes on from there instead of from zero.
        Assert.True(venue.Audio.time >= pausedAt);
    }

    [Fact]
    public async Task OrderedSongPlaysNextAndIsReportedWithItsIds()
    {
        using var venue = new Venue();
        venue.StartReady();
        using var client = new HttpClient();
        // Cumbia is third in player 1's songs, so its song_id is index 2 plus 1, and as this
        // server's first order its id is 1, giving report path 1/3/1.
        Assert.True((await client.GetAsync(Environment.GetEnvironmentVariable("WEB_REQUEST_HOST") + "/public/api/order/1/Cumbia - El Grupo.mp3")).IsSuccessStatusCode);

        venue.scene.Command("play");

        Assert.True(venue.Until(() => venue.server.Received.Contains("/public/api/report/1/3/1") && venue.Audio.clip.name == "Cumbia - El Grupo.mp3", 10));
        Assert.Equal("El Grupo", venue.scene.artist.text);
    }

    [Fact]
    public void AnAdPlaysAfterEveryRecurrenceSongs()
    {
        using var venue = new Venue();
        venue.StartReady();

        venue.scene.Command("play");
        List<string> played = Played(venue, 4);

        Assert.Equal(4, played.Count);
        // Recurrence 2: two songs, then the ad, then songs again.
        Assert.Equal(new[] { false, false, true, false }, played.Select(clip => clip == "Anuncio.mp3"));
    }

    [Theory]
    [InlineData(0, true)]
    [InlineData(-7, false)]
    public void MessagePlaysOnceWithinSixMinutesAfterItsTime(int minutes, bool plays)
    {
        using var venue = new Venue();
        // The name starts with a time as HHmmss: minutes 0 gives now, -7 gives seven minutes ago,
        // past the six-minute window.
        string message = DateTime.Now.AddMinutes(minutes).ToString("HHmmss") + " Aviso.mp3";
        // Venue removed the sample message from the list; the renamed file is added back under the
        // new name.
        File.Move(Path.Combine(venue.data, "uploads", "messages", "120000 Bienvenida.mp3"), Path.Combine(venue.data, "uploads", "messages", message));
        venue.EditPlayers(json => json.Replace("\"messages\": []", $"\"messages\": [\"{message}\"]"));
        venue.StartReady();

        venue.scene.Command("play");
        List<string> played = Played(venue, 2);

        Assert.Equal(plays, played[0] == message);
        // The second clip is never the message again, whether or not it played first.
        Assert.NotEqual(message, played[1]);
    }

    [Fact]
    public void VolumeIsKeptAndRestoredAtTheNextStart()
    {
        using var venue = new Venue();
        venue.StartReady();

        venue.scene.Command("volume 0.25");
        // A new scene with no reset reads the volume that the command stored.
        venue.Start();
        // A do-while loop, so this runs exactly one frame.
        venue.Until(() => true);

        Assert.Equal(0.25f, venue.scene.volume.value);
    }

    [Fact]
    public void HelpOpensTheHelpLink()
    {
        using var venue = new Venue();
        venue.Start();
        var console = new StringWriter();
        TextWriter standard = Console.Out;
        // OpenURL writes to the console, so the console is captured; the finally restores it even
        // when the command throws.
        Console.SetOut(console);
        try
        {
            venue.scene.Command("help");
        }
        finally
        {
            Console.SetOut(standard);
        }
        Assert.Contains("OpenURL: https://wa.me/15550100000", console.ToString());
    }

    [Fact]
    public void ResetMakesTheNextStartAskForACode()
    {
        using var venue = new Venue();
        venue.StartReady();

        venue.scene.Command("reset");
        // Reset clears what linking stored, so the new scene shows the start panel, not loading.
        venue.Start();

        Assert.True(venue.Until(() => venue.scene.startPanel.gameObject.activeSelf));
        Assert.False(venue.scene.loadingPanel.gameObject.activeSelf);
    }

    [Fact]
    public void ClockLogAndLoadingProgressShow()
    {
        using var venue = new Venue();

        venue.StartReady();

        Assert.Matches(@"^\d\d:\d\d:\d\d$", venue.scene.clock.text);
        Assert.Contains("¡Librería actualizada con exito!", venue.scene.debug.text);
        // Four files: three songs and one ad, with the messages list empty.
        Assert.Equal("... Loading (4/4)...\n", venue.scene.loading.text);
    }

    [Fact]
    public void VisualizerFollowsThePlayingTone()
    {
        using var venue = new Venue();
        // Leaves the tone as the only song, so the spectrum shows it alone.
        venue.EditPlayers(json => json.Replace(", \"Balada - La Banda.mp3\", \"Cumbia - El Grupo.mp3\"", ""));
        venue.StartReady();

        venue.scene.Command("play");

        // Rock - Los Tonos is a 440 Hz tone at 16 kHz: spectrum bin 28, in band 3.
        float[] spectrum = VisualizerManager._singleton._samples;
        Assert.True(venue.Until(() => spectrum.Max() > 0.05f));
        // A Blackman window spreads a tone into neighbouring bins, so one bin either side is
        // allowed.
        Assert.InRange(Array.IndexOf(spectrum, spectrum.Max()), 27, 29);
        float[] bands = VisualizerManager._singleton._freqBand;
        Assert.Equal(3, Array.IndexOf(bands, bands.Max()));
        Transform tallest = venue.scene.bars.transform.Cast<Transform>().MaxBy(bar => bar.localScale.y);
        // Bars are named by spectrum index, so the tallest bar must be the loudest bin's.
        Assert.Equal("SampleBar" + Array.IndexOf(spectrum, spectrum.Max()), tallest.gameObject.name);
        float[] own = venue.scene.player.GetComponent<AudioVisualiation>()._samples;
        Assert.InRange(Array.IndexOf(own, own.Max()), 27, 29);
    }

    [Fact]
    public void UpdatePlaylistLoadsEveryLocalClipCountingOneThatFails()
    {
        using var venue = new Venue();
        venue.StartReady();
        // Text written as an mp3 will not decode as audio.
        File.WriteAllText(Path.Combine(PlayerSettings.songsPath, "Rota - Nadie.mp3"), "not audio");

        venue.scene.rockPlayer.StartCoroutine(PlaylistServices.UpdatePlaylist());

        Assert.True(venue.Until(() => PlaylistServices.isPlaylistUpdate));
        // Five: the three songs, the one ad and the broken file, which counts as completed even
        // though it fails.
        Assert.Equal(5, PlaylistServices.PendingLoads);
        Assert.Equal(5, PlaylistServices.CompletedLoads);
    }
}
