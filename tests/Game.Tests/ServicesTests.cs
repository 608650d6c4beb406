/*
 * Tests how the running game copes with server trouble, how it sends telemetry, and how its audio,
 * effect and lighting services behave. Each test drives the game frame by frame through the shared
 * test base and checks the view, panel texts or recorded events. ServerTroubleTests stops,
 * restarts or replaces the test server, or acts as a second client over HTTP through Post and
 * LoginAs. It moves game time either by running frames or by adding to Helper.debugJumpedTime,
 * which crosses timeouts without real waiting. TelemetryTests clears the static analytics
 * recorders before each test and reads the JSON the logging server received. SoundAndEffectTests
 * checks the audio source pool against the configured audio events, then the effect pool's reuse
 * and growth, then the lighting crossfade.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using GameView = GameViewController.GameView;

// Server trouble: the sync error and server blocks views, reconnect, focus and ping.
public class ServerTroubleTests : GameWorld
{
    /// <summary>
    /// Looked up on each access; tests keep the instance read before the trouble and check its
    /// texts once the view has changed.
    /// </summary>
    static UIOutOfSync Panel { get { return Find<UIOutOfSync>(); } }

    static string Text(string key) { return GameViewBehaviour.GetLocalizedText(key); }

    // Another client of the same server, speaking its protocol.
    static JsonElement Post(string path, string json)
    {
        // The blocking .Result calls make the reply arrive before the test steps the game again.
        using (var client = new HttpClient())
        {
            string reply = client.PostAsync(Server.Url + path, new StringContent(json, Encoding.UTF8, "application/json")).Result.Content.ReadAsStringAsync().Result;
            // Replies are wrapped, and callers read only the payload under the top-level "content"
            // property.
            return JsonDocument.Parse(reply).RootElement.GetProperty("content");
        }
    }

    static string LoginAs(long uid)
    {
        // Returns the session's identifying fields without braces, for splicing into later request
        // bodies: uid 7 with session 42 gives "uid":7,"sessionId":42,"clientVersion":5.
        long session = Post("/player/login", "{\"uid\":" + uid + ",\"clientVersion\":5}").GetProperty("sessionId").GetInt64();
        return "\"uid\":" + uid + ",\"sessionId\":" + session + ",\"clientVersion\":5";
    }

    /// <summary>
    /// Triggers an economy save so the game makes a request; tests use it when they need a request
    /// in flight to a stopped or foreign server.
    /// </summary>
    static void SaveEconomyNow() { SaveGameStateManager.GetSingleton().OnEconomyChanged(true); }

    // Runs with longer frames, for waits of many seconds.
    static bool RunLong(Func<bool> until, float seconds, float frame = 0.25f)
    {
        // The old frame time is restored in finally, so a failed wait does not leave later steps
        // running with long frames.
        float old = Host.frameTime;
        Host.frameTime = frame;
        try { return Host.RunUntil(until, seconds); }
        finally { Host.frameTime = old; }
    }

    static void Away(float seconds)
    {
        Host.SetFocus(false);
        // The condition is always false, so the full time passes in one-second frames while the
        // game has no focus.
        RunLong(() => false, seconds, 1);
        Host.SetFocus(true);
    }

    static void RestartsAtInitAndLogsIn()
    {
        // After Continue the game goes back through Start within a second, then must log in again
        // to show the castle.
        Assert.True(RunUntil(() => View == GameView.Start, 1));    // Init loads the UI anew, which shows Start
        Assert.True(RunUntil(CastleShown));
    }

    [Fact]
    public void NoReplyForFiveSecondsShowsSyncErrorAndContinueRestartsTheGame()
    {
        StartAndRegister("Hal");
        // Ivy's win leaves Hal one battle log entry, which is checked after the login here and
        // again after the sync-error restart.
        new BattleLogTests.Attacker("Ivy").Attack("VICTORY");
        Restart();
        Application.LoadLevel(Scenes.First);
        Assert.True(RunUntil(CastleShown));
        Assert.Single(StaticGameUtility.battleLog);
        UIOutOfSync panel = Panel;
        // The port is kept so the server can come back on the address the game already uses.
        int port = new Uri(Server.Url).Port;
        Server.Stop();
        SaveEconomyNow();
        // With the server down the save is retried, and one second later the view is still Main.
        Host.RunFor(1);
        Assert.Equal(GameView.Main, View);  // retried until five seconds have passed
        // Jumping the game clock by five seconds crosses the no-reply limit without waiting in
        // real time.
        Helper.debugJumpedTime += 5;
        Assert.True(RunUntil(() => View == GameView.ServerSyncError, 1));
        Assert.Equal(Text("errors.out_of_sync.title"), panel.title.text);
        Assert.Equal(Text("errors.out_of_sync.description"), panel.description.text);

        // The server must be up before Continue, because Continue restarts the game and logs in
        // again.
        Server.Start(port);
        Click(panel, "Continue");
        RestartsAtInitAndLogsIn();
        Assert.Equal("Hal", StaticGameUtility.username);
        Assert.Single(StaticGameUtility.battleLog);
    }

    [Fact]
    public void AReplyNotFromTheGameServerCountsAsNoReply()
    {
        StartAndRegister("Ivy");
        // The trailing slash is required, because HttpListener prefixes must end in '/'.
        string url = Server.Url + "/";
        Server.Stop();
        using (var foreign = new HttpListener())
        {
            foreign.Prefixes.Add(url);
            foreign.Start();
            // Answers every request with well-formed JSON that lacks the game server's "content"
            // wrapper. When the listener is disposed at the end of the using block, GetContext
            // throws and the empty catch ends the loop. IsBackground keeps this thread from
            // holding the process open.
            new Thread(() => {
                try
                {
                    while (true)
                    {
                        HttpListenerContext context = foreign.GetContext();
                        byte[] page = Encoding.UTF8.GetBytes("{\"status\":\"ok\"}");
                        context.Response.ContentLength64 = page.Length;
                        context.Response.OutputStream.Write(page, 0, page.Length);
                        context.Response.Close();
                    }
                }
                catch (Exception) { }
            }) { IsBackground = true }.Start();
            SaveEconomyNow();
            // Five frames of such replies still leave Main; only the five-second jump turns them
            // into the sync error, as with no reply at all.
            Host.RunFrames(5);
            Assert.Equal(GameView.Main, View);
            Helper.debugJumpedTime += 5;
            Assert.True(RunUntil(() => View == GameView.ServerSyncError, 1));
        }
    }

    /// <summary>Eve attacks Dan's castle and the next ping finds it; returns the attack's end as Eve posts it.</summary>
    static string DanBlockedByAnAttack()
    {
        StartAndRegister("Dan");
        // Eve is registered and logged in over the protocol, not through the game, so the game
        // stays logged in as Dan.
        string eve = LoginAs(Post("/player/register", "{\"username\":\"Eve\",\"clientVersion\":5}").GetProperty("uid").GetInt64());
        long castle = Post("/attack/start", "{" + eve + "}").GetProperty("castleId").GetInt64();
        // Twenty-five seconds covers one twenty-second ping interval plus slack.
        Assert.True(RunLong(() => View == GameView.ServerBlocks, 25));
        // The returned body ends Eve's attack as a loss; callers post it when the attack should be
        // over.
        return "{" + eve + ",\"castleId\":" + castle + ",\"outcome\":\"LOSS\"}";
    }

    [Fact]
    public void CastleUnderAttackBlocksForThreeMinutesThenReconnects()
    {
        string attackEnd = DanBlockedByAnAttack();
        UIOutOfSync panel = Panel;
        Assert.Equal(Text("errors.player_under_attack.title"), panel.title.text);
        // The countdown shows instead of the reconnect prompt, and Continue does nothing while it
        // runs.
        Assert.True(panel.timeRemaining.enabled);
        Assert.NotEqual(Text("errors.tap_to_reconnect"), panel.timeRemaining.text);
        Click(panel, "Continue");
        Host.RunFor(1);
        Assert.Equal(GameView.ServerBlocks, View);

        // Once the attack has ended and 180 seconds have passed, the countdown gives way to the
        // reconnect prompt and Continue restarts.
        Post("/attack/end", attackEnd);
        RunLong(() => false, 180, 1);
        Assert.Equal(Text("errors.tap_to_reconnect"), panel.timeRemaining.text);
        Click(panel, "Continue");
        RestartsAtInitAndLogsIn();
    }

    [Fact]
    public void ASyncErrorDuringTheUnderAttackCountdownReconnectsAtOnce()
    {
        string attackEnd = DanBlockedByAnAttack();
        UIOutOfSync panel = Panel;
        int port = new Uri(Server.Url).Port;
        Server.Stop();
        RunLong(() => false, 21);   // the next ping goes unanswered
        Helper.debugJumpedTime += 5;
        Assert.True(RunUntil(() => View == GameView.ServerSyncError, 1));

        // The server is back and the attack is ended before Continue, so the new login is neither
        // refused nor blocked again.
        Server.Start(port);
        Post("/attack/end", attackEnd);
        Click(panel, "Continue");
        RestartsAtInitAndLogsIn();
    }

    [Fact]
    public void ClientTooOldStopsTheNetworkAndContinueQuits()
    {
        StartAndRegister("Fay");
        UIOutOfSync panel = Panel;
        // Raising the server's minimum above the client's version 5 makes the next request refused
        // as too old.
        Server.minClientVersion = 6;
        SaveEconomyNow();
        Assert.True(RunUntil(() => View == GameView.ServerBlocks, 1));
        Assert.Equal(Text("errors.client_too_old.title"), panel.title.text);
        // The network stays blocked and no countdown shows, because there is nothing to wait for;
        // Continue asks the host to quit instead of restarting.
        Assert.True(NetworkManager.blockNetwork);
        Assert.False(panel.timeRemaining.enabled);
        Click(panel, "Continue");
        Assert.True(Host.quitRequested);
    }

    [Fact]
    public void PingGoesEveryTwentySecondsOnlyWhenLoggedIn()
    {
        Application.LoadLevel(Scenes.First);
        Assert.True(RunUntil(() => View == GameView.Register));
        RunLong(() => false, 25);    // a ping without a session would be refused and show the sync error
        Assert.Equal(GameView.Register, View);
        Scenes.register.OnUserNameChanged("Gil");
        Click(Scenes.register.registerButton);
        Assert.True(RunUntil(CastleShown));
        // One more second lets the requests made after registering finish before another login
        // takes the session.
        Host.RunFor(1);

        LoginAs(ClientConfig.uid);  // logged in elsewhere: the next request gets an error code the game has no case for
        // The error must come 15 to 20.3 seconds after the takeover. Part of the twenty-second
        // ping interval was already counted before it, and 0.3 allows for the 0.25 s frames.
        float since = Time.realtimeSinceStartup;
        Assert.True(RunLong(() => View == GameView.ServerSyncError, 25));
        Assert.InRange(Time.realtimeSinceStartup - since, 15f, 20.3f);
    }

    [Fact]
    public void ComingBackAfterMoreThanThirtySecondsRestarts()
    {
        StartAndRegister("Ned");
        ConstructionSingleton castle = ConstructionSingleton.GetSingleton();
        // Ten seconds away is under the limit: the same construction object survives and Main is
        // still shown.
        Away(10);
        Host.Frame();
        Assert.True(castle != null && View == GameView.Main);    // not restarted

        // Thirty-one seconds away is past thirty, so regaining focus restarts the game through
        // Start.
        Away(31);
        RestartsAtInitAndLogsIn();
    }
}

// Telemetry: each event to Unity Analytics, GameAnalytics and the logging server.
public class TelemetryTests : GameWorld
{
    public TelemetryTests()
    {
        // The recorders are static and xUnit creates a new class instance per test, so clearing
        // here keeps earlier tests' events out.
        UnityEngine.Cloud.Analytics.UnityAnalytics.events.Clear();
        GameAnalyticsSDK.GameAnalytics.designEvents.Clear();
    }

    static JsonElement[] Received(string message)
    {
        // Parses every event the logging server received and keeps those whose _tf_msg matches; a
        // null message keeps them all.
        return Server.LogEvents.Select(e => JsonDocument.Parse(e).RootElement).Where(e => message == null || e.GetProperty("_tf_msg").GetString() == message).ToArray();
    }

    [Fact]
    public void EachEventGoesToTheAnalyticsAndTheLoggingServerWithItsContext()
    {
        StartAndRegister("Tess");
        LoggingHelper.Logger.Log("resources_collected", new Dictionary<string, object> { { "type", "GOLD" } });
        // The event reaches the server only as frames run, so the test waits up to one second for
        // it.
        Assert.True(RunUntil(() => Received("resources_collected").Length == 1, 1));

        JsonElement logged = Received("resources_collected")[0];
        Assert.Equal("GOLD", logged.GetProperty("type").GetString());
        Assert.Equal(ClientConfig.uid.ToString(), logged.GetProperty("_tf_uid").GetString());
        Assert.Equal(LoggingHelper.GetSessionId(), logged.GetProperty("_tf_session").GetString());
        Assert.Equal(LoggingHelper.GetVersion(), logged.GetProperty("_tf_ver").GetString());
        Assert.EndsWith(SystemInfo.deviceUniqueIdentifier, logged.GetProperty("_tf_device").GetString());
        // The timestamp must lie between sixty seconds before the game clock and one second after
        // it.
        Assert.InRange(double.Parse(logged.GetProperty("_tf_ts").GetString()), Helper.GetTimestamp() - 60, Helper.GetTimestamp() + 1);

        // The same event and context also reach Unity Analytics as a dictionary, and GameAnalytics
        // as a design-event string that starts with the event name and a colon and holds key=value
        // pairs.
        var unity = UnityEngine.Cloud.Analytics.UnityAnalytics.events.Single(e => e.Key == "resources_collected").Value;
        Assert.Equal("GOLD", unity["type"]);
        Assert.Equal(ClientConfig.uid, unity["user_id"]);
        Assert.Equal(LoggingHelper.GetSessionId(), unity["session_id"]);
        Assert.Contains("client_version", unity.Keys);
        Assert.Contains("device_id", unity.Keys);
        Assert.Contains("timestamp", unity.Keys);
        string design = GameAnalyticsSDK.GameAnalytics.designEvents.Single(e => e.StartsWith("resources_collected:"));
        Assert.Contains("type=GOLD", design);
        Assert.Contains("user_id=" + ClientConfig.uid, design);
        Assert.Contains("session_id=" + LoggingHelper.GetSessionId(), design);
    }

    [Fact]
    public void UnsentEventsSurviveARestartAndAreSentInOrderWithTheirNumbers()
    {
        StartAndRegister("Uma");
        Host.RunFor(1);
        // Highest sequence number sent so far; the events logged during the outage must continue
        // from it.
        int last = Received(null).Max(e => int.Parse(e.GetProperty("_tf_nr").GetString()));
        int port = new Uri(Server.Url).Port;
        // With the server stopped, both events fail to send and stay queued.
        Server.Stop();
        LoggingHelper.Logger.Log("first_unsent");
        LoggingHelper.Logger.Log("second_unsent");
        Host.RunFor(1);

        // Restart discards the running game, so the events can only arrive if the queue outlives
        // it.
        Restart();
        Server.Start(port);
        Application.LoadLevel(Scenes.First);
        Assert.True(RunUntil(() => Received("second_unsent").Length == 1, 5));
        int[] numbers = Received(null).Select(e => int.Parse(e.GetProperty("_tf_nr").GetString())).ToArray();
        Assert.Equal(Enumerable.Range(1, numbers.Length), numbers);  // numbered in order, none lost or sent twice
        // If the last number before the outage was 12, first_unsent must carry 13 and
        // second_unsent 14.
        Assert.Equal(last + 1, int.Parse(Received("first_unsent")[0].GetProperty("_tf_nr").GetString()));
        Assert.Equal(last + 2, int.Parse(Received("second_unsent")[0].GetProperty("_tf_nr").GetString()));
    }

    [Fact]
    public void AfterAFailedSendItWaitsBeforeTryingAgain()
    {
        StartAndRegister("Val");
        Host.RunFor(1);
        int port = new Uri(Server.Url).Port;
        Server.Stop();
        LoggingHelper.Logger.Log("retried");
        // Two frames let the first send fail; the server is back at once, yet nothing arrives in
        // 4.5 seconds, then the event comes within the next second.
        Host.RunFrames(2);
        Server.Start(port);
        Host.RunFor(4.5f);
        Assert.Empty(Received("retried"));
        Assert.True(RunUntil(() => Received("retried").Length == 1, 1));
    }
}

// Sounds, effects and lighting.
public class SoundAndEffectTests : GameWorld
{
    /// <summary>
    /// The manager keeps its sources as components on its own object; only those currently playing
    /// are returned.
    /// </summary>
    static AudioSource[] Playing() { return AudioManager.GetSingleton().GetComponents<AudioSource>().Where(s => s.isPlaying).ToArray(); }

    static void PlayUISound(string key) { GameViewBehaviour.BroadcastToAllGameObjectsWithInterface<IPlaySoundHandler>(x => x.OnPlayUISoundEvent(key)); }

    static void AssertPlayedAsConfigured(AudioSource source, Configurations.AudioEventConfiguration configured)
    {
        Assert.Contains(source.clip.name, configured.clipNames);
        // Volume is the configured volume plus or minus its variation, times the global effect
        // volume, with 1e-4 for float rounding: volume 0.8, variation 0.1 and effect volume 0.5
        // allow 0.35 to 0.45. Pitch is 1 plus pitchMod, plus or minus pitchVariation.
        Assert.InRange(source.volume, (configured.volume - configured.volumeVariation) * AudioManager.effectVolume - 1e-4f, (configured.volume + configured.volumeVariation) * AudioManager.effectVolume + 1e-4f);
        Assert.InRange(source.pitch, 1 + configured.pitchMod - configured.pitchVariation - 1e-4f, 1 + configured.pitchMod + configured.pitchVariation + 1e-4f);
    }

    static Configurations.AudioEventConfiguration Configured(string key)
    {
        return Configurations.GetSingleton().GetAudioEventConfigurations().Single(c => c.eventKey == key);
    }

    [Fact]
    public void CollectingGoldPlaysItsConfiguredSound()
    {
        StartAndRegister("Abe");
        AudioManager.effectVolume = 0.5f;
        // An hour's jump fills the gold mine, so the click collects and plays its sound.
        Helper.debugJumpedTime += 3600;
        ResourceGenerator gold = UnityEngine.Object.FindObjectsOfType<ResourceGenerator>().First(g => g.resourceType == ResourceManager.ResourceType.GOLD);
        Assert.True(gold.OnClick());
        AssertPlayedAsConfigured(Playing().Single(), Configured("gold.collect"));
    }

    static void StartToRegister()
    {
        Application.LoadLevel(Scenes.First);
        Assert.True(RunUntil(() => View == GameView.Register));
    }

    [Fact]
    public void EachEventPlaysOneOfItsClipsOnAFreeSourceUpToForty()
    {
        StartToRegister();
        Host.RunFrames(2);   // the sounds of the start have ended
        AudioManager.effectVolume = 0.5f;
        List<Configurations.AudioEventConfiguration> configured = Configurations.GetSingleton().GetAudioEventConfigurations();
        // Each configured event gets a new source in order, so source i must match configuration
        // i.
        foreach (Configurations.AudioEventConfiguration c in configured)
            PlayUISound(c.eventKey);
        AudioSource[] sources = AudioManager.GetSingleton().GetComponents<AudioSource>();
        Assert.Equal(configured.Count, sources.Length);
        for (int i = 0; i < sources.Length; i++)
            AssertPlayedAsConfigured(sources[i], configured[i]);

        // An unknown key plays nothing.
        PlayUISound("no.such.event");
        Assert.Equal(configured.Count, Playing().Length);

        // Together with the sounds already playing, this makes 41 requests; the one beyond the
        // 40-source cap finds no free source, so there are 40 sources and all of them play.
        for (int i = configured.Count; i < 41; i++)
            PlayUISound("ui.click");
        Assert.Equal(40, AudioManager.GetSingleton().GetComponents<AudioSource>().Length);
        Assert.Equal(40, Playing().Length);

        // Once all clips have ended, the next sound reuses the first source instead of adding one.
        Host.Frame();   // the clips have ended: their sources are free again
        PlayUISound("ui.click");
        Assert.Equal(40, AudioManager.GetSingleton().GetComponents<AudioSource>().Length);
        Assert.Same(sources[0], Playing().Single());
    }

    [Fact]
    public void EffectPoolIsPrewarmedSpawnsTheFirstFreeInstanceAndGrows()
    {
        StartToRegister();
        var manager = Find<EffectManager>();
        EffectManager.EffectPrefab pool = manager.effectPrefabs.Single(e => e.effectType == EffectManager.EffectType.SoldierDeath);
        // The pool starts with two idle instances.
        Assert.Equal(2, pool.instances.Count);
        Assert.All(pool.instances, e => Assert.False(e.inUse));

        // The checks below read the third argument as the scale and place the spawn between 0.3
        // and 0.6 seconds after the call.
        Action spawn = () => GameViewBehaviour.BroadcastToAllGameObjectsWithInterface<ISpawnEffectHandler>(
            x => x.SpawnEffect(EffectManager.EffectType.SoldierDeath, new Vector3(3, 4, 0), 2, 0.5f));
        spawn();
        Host.RunFor(0.3f);
        Assert.False(pool.instances[0].inUse);  // not before its delay
        Host.RunFor(0.3f);
        Assert.True(pool.instances[0].inUse);
        Assert.Equal(new Vector3(3, 4, 0), pool.instances[0].transform.position);
        Assert.Equal(Vector3.one * 2, pool.instances[0].transform.localScale);
        Assert.True(pool.instances[0].GetComponent<Animator>().GetBool("spawn"));

        // Two more spawns while the first instance is busy take the second instance, then grow the
        // pool by a third, which is parented to the manager.
        spawn();
        spawn();
        Host.RunFor(0.6f);
        Assert.Equal(3, pool.instances.Count);
        Assert.All(pool.instances, e => Assert.True(e.inUse));
        Assert.Equal(manager.transform, pool.instances[2].transform.parent);

        // After five seconds all three are free again, and the next spawn takes the first free
        // one, index 0.
        Host.RunFor(5);
        spawn();
        Host.RunFor(0.6f);
        Assert.Equal(3, pool.instances.Count);
        Assert.Equal(new[] { true, false, false }, pool.instances.Select(e => e.inUse));
    }

    [Fact]
    public void TheGKeyCrossfadesTheLightingToDuskThenNight()
    {
        StartToRegister();
        var lighting = Find<LightingController>();
        Camera camera = lighting.backgroundSolidCamera;
        Color day = camera.backgroundColor, night = lighting.lightingProfiles.Single(p => p.name == "night").zFadeColor;
        // Day is the first profile's fade colour.
        Assert.Equal(lighting.lightingProfiles[0].zFadeColor, day);

        Color dusk = lighting.lightingProfiles.Single(p => p.name == "dusk").zFadeColor;

        Input.PressKey(KeyCode.G);   // dusk over 5 s, then night
        Host.RunFor(2.5f);
        // Halfway through the five-second fade, blue is the mean of day and dusk within 0.05, as a
        // linear blend gives.
        Assert.InRange(camera.backgroundColor.b, (day.b + dusk.b) / 2 - 0.05f, (day.b + dusk.b) / 2 + 0.05f);
        Host.RunFor(2.6f);
        Assert.Equal(dusk, camera.backgroundColor);
        // Night is reached in about five more seconds and then holds.
        Host.RunFor(5.5f);
        Assert.Equal(night, camera.backgroundColor);
        Host.RunFor(0.5f);
        Assert.Equal(night, camera.backgroundColor);
    }
}
