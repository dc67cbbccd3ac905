using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using UnityEngine;

namespace GarleTra
{
    /// <summary>
    /// The desktop player's link to its parent program: a TCP server on 127.0.0.1 that takes one JSON
    /// line per message and hands setups, shots and controls to the game on the main thread.
    /// </summary>
    public class IpcServer : MonoBehaviour
    {
        public event Action<SetupData> setupCallback;
        public event Action<ShotData> enqueueShotCallback;
        public event Action<ControlData> enqueueControlCallback;

        /// <summary>
        /// The port listened on: -ipcPort N from the command line, else a free one picked at OnEnable.
        /// </summary>
        public int port { get; private set; }

        private TcpListener listener;
        private TcpClient client;
        private StreamWriter writer;
        private readonly ConcurrentQueue<string> received = new ConcurrentQueue<string>();
        private readonly Queue<string> pending = new Queue<string>();
        private readonly object sendLock = new object();

        /// <summary>
        /// Unity Awake event: reads the port from the command line
        /// </summary>
        private void Awake()
        {
            var args = Environment.GetCommandLineArgs();
            for (int i = 0; i < args.Length - 1; i++)
            {
                if (args[i] == "-ipcPort" && int.TryParse(args[i + 1], out int p)) port = p;
            }
        }

        /// <summary>
        /// Unity OnEnable event: starts listening and accepting clients on a background thread
        /// </summary>
        private void OnEnable()
        {
            try
            {
                listener = new TcpListener(IPAddress.Loopback, port);
                listener.Start();
            }
            catch (SocketException e)
            {
                Debug.LogError($"IPC: cannot listen on port {port}: {e.Message}");
                listener = null;
                return;
            }
            port = ((IPEndPoint)listener.LocalEndpoint).Port;
            Debug.Log($"IPC listening on 127.0.0.1:{port}");
            var owned = listener;
            new Thread(() => Serve(owned)) { IsBackground = true, Name = "IpcServer" }.Start();
        }

        /// <summary>
        /// Unity OnDisable event: closes the listener and the client (also on OnDestroy)
        /// </summary>
        private void OnDisable()
        {
            listener?.Stop();
            listener = null;
            lock (sendLock)
            {
                client?.Close();
                client = null;
                writer = null;
            }
        }

        private void OnDestroy() => OnDisable();

        /// <summary>
        /// Accepts one client at a time and queues its lines until it disconnects
        /// </summary>
        private void Serve(TcpListener owned)
        {
            while (true)
            {
                TcpClient accepted;
                try { accepted = owned.AcceptTcpClient(); }
                catch (Exception) { return; } // listener stopped
                var stream = accepted.GetStream();
                lock (sendLock)
                {
                    client = accepted;
                    writer = new StreamWriter(stream, new UTF8Encoding(false)) { NewLine = "\n", AutoFlush = true };
                    while (pending.Count > 0 && Write(pending.Peek())) pending.Dequeue();
                }
                try
                {
                    var reader = new StreamReader(stream, new UTF8Encoding(false));
                    string line;
                    while ((line = reader.ReadLine()) != null) received.Enqueue(line);
                }
                catch (Exception) { } // connection dropped or closed
                lock (sendLock)
                {
                    if (client == accepted) { client = null; writer = null; }
                }
                accepted.Close();
            }
        }

        /// <summary>
        /// Writes one line to the connected client; false (and the client is dropped) when it fails
        /// </summary>
        private bool Write(string line)
        {
            if (writer == null) return false;
            try { writer.WriteLine(line); return true; }
            catch (Exception)
            {
                client?.Close();
                client = null;
                writer = null;
                return false;
            }
        }

        /// <summary>
        /// Sends a message line to the parent program, or keeps it until a client connects
        /// </summary>
        public void SendResponse(string message)
        {
            lock (sendLock)
            {
                if (pending.Count > 0 || !Write(message)) pending.Enqueue(message);
            }
        }

        /// <summary>
        /// Unity Update event: hands the received messages to the game in arrival order
        /// </summary>
        private void Update()
        {
            while (received.TryDequeue(out string line))
            {
                if (string.IsNullOrWhiteSpace(line)) continue;
                Dispatch(line);
            }
        }

        private void Dispatch(string line)
        {
            ReceivedJsonData data = null;
            string error = "not a JSON object";
            try { data = JsonUtility.FromJson<ReceivedJsonData>(line); }
            catch (Exception e) { error = e.Message; }
            if (data == null)
            {
                Debug.LogError($"IPC: cannot parse message ({error}): {line}");
                return;
            }
            switch (data.type)
            {
                case "setup": setupCallback?.Invoke(data.setupData); break;
                case "shot": enqueueShotCallback?.Invoke(data.shot); break;
                case "control": enqueueControlCallback?.Invoke(data.control); break;
                default: Debug.LogError($"IPC: unknown message type '{data.type}': {line}"); break;
            }
        }
    }
}
