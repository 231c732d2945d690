// Replacement for the engine's socket.io client (SocketIO, SocketIO.Events, SocketIO.JSON): hands on to
// the NuGet package SocketIOClient. Received events are queued and handed to the callbacks on the
// engine's main loop, their arguments as plain values (string, number, dictionary, list).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using SocketIO.Events;
using SocketIO.JSON;
using UnityEngine;

namespace SocketIO.Events
{
    public delegate void SocketIOEvent(Socket socket, Packet packet, params object[] args);

    public enum SocketIOEventTypes { Error }
}

namespace SocketIO
{
    public class Packet { }

    public class SocketOptions { }

    /// <summary>The Uri's path is the socket.io path; each socket is one namespace on that server.</summary>
    public class SocketManager
    {
        readonly Uri uri;
        readonly List<Socket> sockets = new List<Socket>();

        /// <summary>
        /// The options are ignored here, whereas the real manager applies them to its connection.
        /// </summary>
        public SocketManager(Uri uri, SocketOptions options) => this.uri = uri;

        public Socket GetSocket(string nsp)
        {
            var socket = new Socket(new Uri(uri, nsp), uri.AbsolutePath.TrimEnd('/'));
            sockets.Add(socket);
            return socket;
        }

        public void Close() => sockets.ForEach(s => s.Close());
    }

    public class Socket
    {
        readonly SocketIOClient.SocketIO io;
        readonly Dictionary<string, List<(SocketIOEvent callback, bool once)>> handlers = new Dictionary<string, List<(SocketIOEvent, bool)>>();
        Task sending = Task.CompletedTask;
        bool closed;

        internal Socket(Uri nsp, string path)
        {
            // Reconnection is off, so a dropped connection stays down; the real client reconnects
            // by default.
            io = new SocketIOClient.SocketIO(nsp, new SocketIOClient.SocketIOOptions { Path = path, Reconnection = false });
            io.OnAny((name, ctx) => { Received(name, ((List<object>)Json.Decode(ctx.RawText)).Skip(1).ToArray()); return Task.CompletedTask; });
            io.OnError += (sender, error) => Received("Error", error);
            sending = io.ConnectAsync().ContinueWith(t => { if (t.IsFaulted) Received("Error", t.Exception.InnerException.Message); });
        }

        void Received(string name, params object[] args) => Engine.Post(() => Dispatch(name, args));

        void Dispatch(string name, object[] args)
        {
            if (closed || !handlers.TryGetValue(name, out var list)) return;
            foreach (var h in list.ToList())
            {
                if (h.once) list.Remove(h);
                // The packet argument is always null here, unlike the real client, which passes
                // the received packet.
                h.callback(this, null, args);
            }
        }

        void Add(string name, SocketIOEvent callback, bool once)
        {
            if (!handlers.ContainsKey(name)) handlers[name] = new List<(SocketIOEvent, bool)>();
            handlers[name].Add((callback, once));
        }

        public void On(string ev, SocketIOEvent callback) => Add(ev, callback, false);
        public void On(SocketIOEventTypes ev, SocketIOEvent callback) => Add(ev.ToString(), callback, false);
        public void Once(string ev, SocketIOEvent callback) => Add(ev, callback, true);
        public void Off(string ev) => handlers.Remove(ev);

        public void Emit(string ev, params object[] args) => Send(() => io.EmitAsync(ev, args));

        public void Emit(string ev, SocketIOEvent ack, params object[] args) => Send(() => io.EmitAsync(ev, args, message =>
        {
            object[] answer = ((List<object>)Json.Decode(message.RawText)).ToArray();
            Engine.Post(() => { if (!closed) ack(this, null, answer); });
            return Task.CompletedTask;
        }));

        /// <summary>Sends in order, once connected.</summary>
        void Send(Func<Task> emit) => sending = sending.ContinueWith(_ => emit()).Unwrap();

        internal void Close()
        {
            closed = true;
            Send(() => io.DisconnectAsync());
        }
    }
}

namespace SocketIO.JSON
{
    public static class Json
    {
        public static string Encode(object value) => JsonSerializer.Serialize(value);

        /// <summary>Objects become dictionaries, arrays lists, numbers long or double.</summary>
        public static object Decode(string json) => Plain(JsonDocument.Parse(json).RootElement);

        static object Plain(JsonElement e)
        {
            switch (e.ValueKind)
            {
                case JsonValueKind.Object: return e.EnumerateObject().ToDictionary(p => p.Name, p => Plain(p.Value));
                case JsonValueKind.Array: return e.EnumerateArray().Select(Plain).ToList();
                case JsonValueKind.String: return e.GetString();
                case JsonValueKind.Number: return e.TryGetInt64(out long l) ? l : (object)e.GetDouble();
                case JsonValueKind.True: return true;
                case JsonValueKind.False: return false;
                default: return null;
            }
        }
    }
}
