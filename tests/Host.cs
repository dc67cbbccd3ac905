using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using GarleTra;
using UnityEngine;
using UnityEngine.UIElements;
using Xunit;

// The stand-in's world is static: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Builds the game as the start does and plays its host: the parent program over IPC (or the mobile
/// bridge), and game time through StandIn.
/// </summary>
sealed class Host : IDisposable
{
    public const string Clubs = "[{\"name\":\"DR\",\"id\":\"DR\",\"distance\":210},{\"name\":\"7I\",\"id\":\"7I\",\"distance\":140},{\"name\":\"PW\",\"id\":\"PW\",\"distance\":60},{\"name\":\"Putter\",\"id\":\"PT\",\"distance\":0}]";
    public readonly GameManager game;
    public readonly List<string> errors = new List<string>();
    readonly TcpClient client;
    readonly StreamWriter writer;
    readonly BlockingCollection<string> lines = new BlockingCollection<string>();

    public Host(RuntimePlatform platform = RuntimePlatform.WindowsPlayer, bool editor = false, string bundle = null, GameModes mode = GameModes.Range)
    {
        StandIn.Reset();
        StandIn.platform = platform;
        StandIn.isEditor = editor;
        Application.logMessageReceived += (message, stack, type) => { if (type != LogType.Log) errors.Add(message); };
        game = GameLoader.Build(bundle, mode);
        StandIn.Frame();
        if (platform != RuntimePlatform.WindowsPlayer) return;
        client = new TcpClient("127.0.0.1", game.GetComponent<IpcServer>().port);
        writer = new StreamWriter(client.GetStream(), new UTF8Encoding(false)) { NewLine = "\n", AutoFlush = true };
        var reader = new StreamReader(client.GetStream());
        new Thread(() => { try { for (string line; (line = reader.ReadLine()) != null;) lines.Add(line); } catch (Exception) { } }) { IsBackground = true }.Start();
    }

    public static string Bundle(string name) => Path.Combine(AppContext.BaseDirectory, "bundles", name);

    public static string SetupJson(GameModes mode, string bundle, string units = "imperial", int players = 1, string extra = "")
    {
        var list = new List<string>();
        for (int i = 1; i <= players; i++) list.Add($"{{\"name\":\"Player {i}\",\"id\":\"p{i}\",\"clubs\":{Clubs}}}");
        return $"{{\"bundlePath\":\"{bundle.Replace("\\", "/")}\",\"gameMode\":{(int)mode},\"units\":\"{units}\",\"shotsPerRound\":2,\"puttingEnabled\":true,\"players\":[{string.Join(",", list)}]{extra}}}";
    }

    public static string ShotJson(float speed, float vla, float hla = 0, float spin = 2500, float axis = 0) =>
        FormattableString.Invariant($"{{\"ballSpeed\":{speed},\"verticalLaunchAngle\":{vla},\"horizontalLaunchAngle\":{hla},\"spinSpeed\":{spin},\"spinAxis\":{axis}}}");

    /// <summary>Writes a line as the parent program, and gives the server a moment to take it in.</summary>
    public void Send(string type, string field, string json)
    {
        writer.WriteLine($"{{\"type\":\"{type}\",\"{field}\":{json}}}");
        Thread.Sleep(20);
    }

    /// <summary>Runs frames in real time until the condition holds, for work off the main thread.</summary>
    public static void RealTimeUntil(Func<bool> done)
    {
        for (int i = 0; i < 500 && !done(); i++)
        {
            StandIn.Frame();
            Thread.Sleep(5);
        }
    }

    /// <summary>Sets up a game over IPC and waits until it is ready.</summary>
    public void Setup(GameModes mode, string bundle, string units = "imperial", int players = 1, string extra = "")
    {
        Send("setup", "setupData", SetupJson(mode, Bundle(bundle), units, players, extra));
        Next("status");
    }

    /// <summary>Runs frames, giving the IPC threads a moment every 8, until the condition holds.</summary>
    public static void RunUntil(Func<bool> done, string waitingFor, float seconds = 40)
    {
        for (int frame = 0; frame < seconds * 60; frame++)
        {
            if (done()) return;
            StandIn.Frame();
            if (frame % 8 == 0) Thread.Sleep(1);
        }
        throw new TimeoutException($"no {waitingFor}");
    }

    /// <summary>Runs frames until the parent program receives a line of that type, and returns it.</summary>
    public string Next(string type, float seconds = 40)
    {
        string found = null;
        RunUntil(() =>
        {
            while (found == null && lines.TryTake(out var line))
                if (line.Contains($"\"type\":\"{type}\"")) found = line;
            return found != null;
        }, $"{type} line", seconds);
        return found;
    }

    /// <summary>Sends a shot and returns its result line, then runs on until the next shot is set up.</summary>
    public ShotResultData Shoot(string shotJson)
    {
        Send("shot", "shot", shotJson);
        var result = JsonUtility.FromJson<ShotResultData>(Next("result"));
        Next("player");
        return result;
    }

    public VisualElement Panel => game.uiGameInformation.GetComponent<UIDocument>().rootVisualElement;

    public string Text(string name) => Panel.Q<TextElement>(name).text;

    /// <summary>The score to par as the panel and the score card show it.</summary>
    public static string ToPar(int score) => score == 0 ? "E" : score.ToString("+0;-0");

    public static bool Shown(VisualElement element) => element.style.display != DisplayStyle.None;

    public void Dispose()
    {
        client?.Close();
        if (game.GetComponent<IpcServer>() is IpcServer ipc) ipc.enabled = false;
    }
}
