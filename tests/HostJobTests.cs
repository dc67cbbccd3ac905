/*
 * Drives the whole game through Host, which each test builds and disposes at its end, and checks
 * what the game tells its parent and what its UI shows. Input goes in through host.Send, or
 * through SendMessage on the game object for the mobile path. Output comes back through host.Next,
 * read by message type, or as Android calls recorded in StandIn.androidCalls. Game time moves only
 * when a test calls StandIn.Run, StandIn.Frame or Host.RealTimeUntil, so each assertion follows
 * the step meant to cause it.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.UIElements;
using Xunit;

// Jobs 1-4 and 17-19: the player's start, setups from each host, exit, the editor game and log forwarding.
public class HostJobTests
{
    /// <summary>
    /// Recorded Android calls under this method name carry a JSON message for the mobile app as
    /// their first argument.
    /// </summary>
    const string Bridge = "com.azesmwayreactnativeunity.ReactNativeUnityViewManager.sendMessageToMobileApp";

    /// <summary>
    /// The loading screen, score card and hazard dialog are all looked up from their UIDocument
    /// root this way.
    /// </summary>
    static VisualElement Root(Component view) => view.GetComponent<UIDocument>().rootVisualElement;

    /// <summary>
    /// Takes every recorded call to Bridge, casts its first argument to string and keeps those
    /// containing the exact "type":"&lt;type&gt;" text; the match is textual, so a space after the
    /// colon would not match.
    /// </summary>
    static string[] BridgeMessages(string type) =>
        StandIn.androidCalls.Where(c => c.method == Bridge).Select(c => (string)c.args[0]).Where(m => m.Contains($"\"type\":\"{type}\"")).ToArray();

    [Fact]
    public void StartMakesTheBallAndAimStickListensAndAnnouncesItself()
    {
        using var host = new Host();
        // Constructing Host alone, before any setup, must already have produced the game-started
        // action.
        Assert.Equal("{\"type\":\"action\",\"action\":\"game-started\"}", host.Next("action"));
        Assert.NotNull(host.game.golfBall.GetComponent<SphereCollider>());
        Assert.NotNull(host.game.aimStick);
        Assert.Equal("LOADING COURSE", Root(host.game.uiLoadingScreen).Q<Label>("loadingText").text);
        Assert.True(Host.Shown(Root(host.game.uiLoadingScreen).Q("loadingScreen")));
        // Compared by reference: the map panel must show the map camera's own RenderTexture.
        Assert.Same(host.game.mapCamera.renderTexture, host.Panel.Q("mapRender").style.backgroundImage.value.renderTexture);
    }

    [Fact]
    public void SetupFromALocalBundleStartsTheGameWithItsSettings()
    {
        using var host = new Host();
        // Two players, metric units and two shots per round, plus elevation 1600, mouse mode and a
        // camera offset of 0.25, each checked below.
        host.Send("setup", "setupData", Host.SetupJson(GameModes.Course, Host.Bundle("course.bundle"), "metric", 2, ",\"elevation\":1600,\"mouseMode\":true,\"cameraOffset\":0.25"));
        Assert.Contains("\"playerId\":\"p1\"", host.Next("player"));
        Assert.Equal("{\"type\":\"status\",\"status\":\"ready\"}", host.Next("status"));
        var mode = Assert.IsType<GameModeCourse>(host.game.activeGameMode);
        Assert.Equal("Course", host.game.gameScene.name);
        Assert.Equal(new[] { "Player 1", "Player 2" }, mode.playerList.Select(p => p.name));
        Assert.Equal(4, mode.playerList[1].clubs.Length);
        Assert.Equal((ZENTAVEXDisplayUnits.Metric, 2, true), (mode.displayUnits, mode.shotsPerRound, mode.puttingEnabled));
        Assert.Equal((1600f, 0.25f), (host.game.elevation, host.game.gameCamera.horizontalOffset));
        // A finished setup hides both the launch card and the loading screen.
        Assert.False(Host.Shown(host.Panel.Q("launchCard")));
        Assert.False(Host.Shown(Root(host.game.uiLoadingScreen).Q("loadingScreen")));
    }

    [Fact]
    public void SetupWithoutABundlePathOrWithAMissingFileLoadsNothingAndWithoutPlayersOnlyLogsIt()
    {
        using (var host = new Host())
        {
            // This setup has no bundlePath at all; the next names a file that does not exist, and
            // each logs its own error.
            host.Send("setup", "setupData", "{\"gameMode\":0}");
            host.Send("setup", "setupData", Host.SetupJson(GameModes.Range, Host.Bundle("none.bundle")));
            // Run takes seconds of game time, so the failed load has a second to report before the
            // errors are read.
            StandIn.Run(1);
            Assert.Contains("Error: Missing 'bundlePath' in setupData", host.errors);
            Assert.Contains("Failed to load AssetBundle from: " + Host.Bundle("none.bundle"), host.errors);
            Assert.Null(host.game.activeGameMode);
        }
        using (var host = new Host())
        {
            // With zero players the mode still starts, but an error is logged.
            host.Send("setup", "setupData", Host.SetupJson(GameModes.Range, Host.Bundle("range.bundle"), players: 0));
            Host.RealTimeUntil(() => host.game.activeGameMode != null);
            Assert.Contains("Missing players in setupData!", host.errors);
            // Clearing the errors and running one more second shows that the error is logged once
            // and not again on every frame.
            host.errors.Clear();
            StandIn.Run(1);
            Assert.Empty(host.errors);
        }
    }

    [Fact]
    public void SetupFromARemoteBundleDownloadsIt()
    {
        using var host = new Host();
        // Binding to port 0 lets the OS choose a free port; the listener is stopped at once, so
        // the port is free but not held.
        int FreePort() { var l = new TcpListener(IPAddress.Loopback, 0); l.Start(); int p = ((IPEndPoint)l.LocalEndpoint).Port; l.Stop(); return p; }
        int port = FreePort();
        using var server = new HttpListener();
        server.Prefixes.Add($"http://127.0.0.1:{port}/");
        server.Start();
        // Serves exactly one request with the local range bundle's bytes, so the first setup
        // downloads a real bundle over HTTP.
        Task.Run(() =>
        {
            var context = server.GetContext();
            var body = System.IO.File.ReadAllBytes(Host.Bundle("range.bundle"));
            context.Response.OutputStream.Write(body, 0, body.Length);
            context.Response.Close();
        });
        host.Send("setup", "setupData", Host.SetupJson(GameModes.Range, $"http://127.0.0.1:{port}/range.bundle", extra: ",\"isRemoteBundle\":true"));
        Host.RealTimeUntil(() => host.game.activeGameMode != null);
        Assert.Contains("ready", host.Next("status"));
        Assert.IsType<GameModeRange>(host.game.activeGameMode);

        // A fresh free port has no server behind it, so the download fails and exactly one error,
        // the connection message, is logged.
        host.Send("setup", "setupData", Host.SetupJson(GameModes.Range, $"http://127.0.0.1:{FreePort()}/range.bundle", extra: ",\"isRemoteBundle\":true"));
        Host.RealTimeUntil(() => host.errors.Count > 0);
        Assert.Equal(new[] { "Cannot connect to destination host" }, host.errors);
    }

    [Fact]
    public void MobileBridgeSetsUpShootsAndShowsTheLaunchStatus()
    {
        using var host = new Host(RuntimePlatform.Android);
        StandIn.keyboardAttached = false;
        // On the mobile path the host calls the game object's methods by name with the JSON as the
        // single argument, instead of using IPC.
        host.game.gameObject.SendMessage("ExternalSetup", Host.SetupJson(GameModes.Range, Host.Bundle("range.bundle")));
        StandIn.Run(1);
        Assert.Single(BridgeMessages("status"));
        host.game.gameObject.SendMessage("ExternalShot", Host.ShotJson(100, 18, spin: 5000));
        // Fifteen seconds of game time let the shot fly and come to rest before its single result
        // is read from the bridge.
        StandIn.Run(15);
        var result = JsonUtility.FromJson<ShotResultData>(Assert.Single(BridgeMessages("result")));
        Assert.Equal(100, result.shot.ballSpeed);
        host.game.gameObject.SendMessage("ExternalLaunchStatus", "{\"connected\":true,\"ready\":true}");
        Assert.Equal("Ready", host.Text("launchStatus"));
    }

    [Fact]
    public async Task ExitShowsTheExitScreenTellsTheParentAndQuits()
    {
        using var host = new Host();
        host.Setup(GameModes.Range, "range.bundle");
        StandIn.Click(host.Panel.Q<Button>("zentavexButton"));
        StandIn.Click(host.Panel.Q<Button>("exitButton"));
        Assert.Equal("EXITING", Root(host.game.uiLoadingScreen).Q<Label>("loadingText").text);
        Assert.Equal("{\"type\":\"action\",\"action\":\"exit\"}", host.Next("action"));
        // RunRealTime runs on a worker thread; the test passes only if it returns within five
        // seconds, which shows the game loop stopped after exit.
        var run = Task.Run(StandIn.RunRealTime);
        Assert.Same(run, await Task.WhenAny(run, Task.Delay(5000)));
    }

    [Fact]
    public void EditorStartsATestGameFromTheInspectorFields()
    {
        // In editor mode the bundle and mode come from constructor arguments, with no setup
        // message.
        using var host = new Host(editor: true, bundle: Host.Bundle("range.bundle"), mode: GameModes.RangeGame);
        // Waiting for the status message makes sure the game has started before the mode is read.
        host.Next("status");
        var mode = host.game.activeGameMode;
        // Player names, shots per round and units all come without a setup message, so these are
        // the values the editor path supplies.
        Assert.Equal(new[] { "Grizzly Adams", "Player 2" }, mode.playerList.Select(p => p.name));
        Assert.Equal((3, ZENTAVEXDisplayUnits.Imperial), (mode.shotsPerRound, mode.displayUnits));
        Assert.Equal("Detecting", host.Text("launchStatus"));
        Assert.Equal("SHOT 1 / 3", host.Text("shotCounter"));
    }

    [Fact]
    public void LogsAreForwardedToTheMobileBridge()
    {
        using var host = new Host(RuntimePlatform.Android);
        // A plain warning must reach the bridge; the stack must name this test method, so the
        // caller's stack is forwarded with it.
        Debug.LogWarning("low battery");
        // Last is used because earlier log messages may already be on the bridge.
        var log = JsonUtility.FromJson<LogMessage>(BridgeMessages("log").Last());
        Assert.Equal("low battery", log.message);
        Assert.Contains("LogsAreForwardedToTheMobileBridge", log.stack);
    }
}
