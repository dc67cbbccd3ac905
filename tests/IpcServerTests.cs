/*
 * Tests IpcServer from the parent's side. Each test calls StandIn.Reset, adds the component to a
 * new GameObject, connects a TcpClient to its port and exchanges newline-ended JSON lines.
 * Incoming lines are routed by their type field to the setup, shot and control callbacks, and
 * replies go out through SendResponse. Each test disables the component at its end.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using GarleTra;
using UnityEngine;
using Xunit;

// Rule tests of IpcServer: a TcpClient plays the parent program.
public class IpcServerTests
{
    static (TcpClient, StreamWriter, StreamReader) Connect(IpcServer ipc)
    {
        // The 5 s receive timeout makes ReadLine fail instead of hanging when a reply never comes.
        var client = new TcpClient("127.0.0.1", ipc.port) { ReceiveTimeout = 5000 };
        var stream = client.GetStream();
        // UTF-8 without a BOM keeps stray bytes out of the first JSON line, and "\n" with
        // AutoFlush sends each WriteLine at once as one whole message.
        return (client, new StreamWriter(stream, new UTF8Encoding(false)) { NewLine = "\n", AutoFlush = true },
            new StreamReader(stream, Encoding.UTF8));
    }

    [Fact]
    public void MessagesReachTheirCallbacksInOrderOnTheMainThread()
    {
        StandIn.Reset();
        var ipc = new GameObject("ipc").AddComponent<IpcServer>();
        var got = new List<string>();
        int main = Thread.CurrentThread.ManagedThreadId;
        bool offMain = false;
        // Records every callback and flags any that runs on a thread other than the test's.
        void Note(string s) { got.Add(s); offMain |= Thread.CurrentThread.ManagedThreadId != main; }
        ipc.setupCallback += d => Note($"setup {d.bundlePath} {d.gameMode} {d.players[0].name}");
        ipc.enqueueShotCallback += s => Note($"shot {s.ballSpeed} {s.spinAxis}");
        ipc.enqueueControlCallback += c => Note($"control {c.command} {c.state}");
        var (client, w, _) = Connect(ipc);
        using (client)
        {
            w.WriteLine("{\"type\":\"setup\",\"setupData\":{\"bundlePath\":\"range.bundle\",\"gameMode\":2,\"players\":[{\"name\":\"Ann\"}]}}");
            w.WriteLine("{\"type\":\"shot\",\"shot\":{\"ballSpeed\":150.5,\"spinAxis\":-3}}");
            w.WriteLine("{\"type\":\"control\",\"control\":{\"command\":4,\"state\":2}}");
            Thread.Sleep(200);
            Assert.Empty(got); // only a frame hands them over
            // Runs the game until all three callbacks have fired.
            Host.RealTimeUntil(() => got.Count >= 3);
        }
        // Command 4 and state 2 come out as ClubUp and Pressed, so the numbers in the JSON map
        // onto those enum values.
        Assert.Equal(new[] { "setup range.bundle 2 Ann", "shot 150.5 -3", "control ClubUp Pressed" }, got);
        Assert.False(offMain);
        ipc.enabled = false;
    }

    [Fact]
    public void RepliesSentBeforeTheClientConnectsArriveAfterItDoes()
    {
        StandIn.Reset();
        var ipc = new GameObject("ipc").AddComponent<IpcServer>();
        // Both replies are sent before any client exists; they are held and delivered in order
        // once one connects.
        ipc.SendResponse("{\"type\":\"action\",\"action\":\"game-started\"}");
        ipc.SendResponse("{\"type\":\"status\",\"status\":\"ready\"}");
        var (client, _, r) = Connect(ipc);
        using (client)
        {
            Assert.Equal("{\"type\":\"action\",\"action\":\"game-started\"}", r.ReadLine());
            Assert.Equal("{\"type\":\"status\",\"status\":\"ready\"}", r.ReadLine());
            // Once a client is connected, a reply arrives directly after the queued ones.
            ipc.SendResponse("{\"type\":\"result\"}");
            Assert.Equal("{\"type\":\"result\"}", r.ReadLine());
        }
        ipc.enabled = false;
    }

    [Fact]
    public void BadLinesAreLoggedAndTheNextGoodLineArrives()
    {
        StandIn.Reset();
        var errors = new List<string>();
        Application.logMessageReceived += (text, stack, type) => { if (type == LogType.Error) errors.Add(text); };
        var ipc = new GameObject("ipc").AddComponent<IpcServer>();
        ShotData shot = null;
        ipc.enqueueShotCallback += s => shot = s;
        var (client, w, _) = Connect(ipc);
        using (client)
        {
            // A non-JSON line and an unknown type each log one error and are dropped; the shot
            // line after them must still reach its callback.
            w.WriteLine("this is not json");
            w.WriteLine("{\"type\":\"teleport\"}");
            w.WriteLine("{\"type\":\"shot\",\"shot\":{\"ballSpeed\":99}}");
            Host.RealTimeUntil(() => shot != null);
        }
        Assert.Equal(99f, shot.ballSpeed);
        Assert.Equal(2, errors.Count);
        // The second error is the one for the unknown type, and it names that type.
        Assert.Contains("teleport", errors[1]);
        ipc.enabled = false;
    }
}
