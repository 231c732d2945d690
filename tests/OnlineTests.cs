using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Threading.Tasks;
using BowlingStars3D;
using SocketIOClient;
using UnityEngine;
using Xunit;

/// <summary>The stand-in game servers, started for the online tests and stopped after them.</summary>
public sealed class ServerProcess : IDisposable
{
    readonly Process node;
    public readonly ConcurrentQueue<string> Lines = new ConcurrentQueue<string>();

    public ServerProcess()
    {
        // Walks up from the test binaries' folder to the folder holding Game.csproj, the root that
        // the script path is relative to.
        string root = AppContext.BaseDirectory;
        while (!File.Exists(Path.Combine(root, "Game.csproj"))) root = Path.GetDirectoryName(root);
        node = Process.Start(new ProcessStartInfo("node", "stubs/server/server.js") { WorkingDirectory = root, RedirectStandardOutput = true });
        node.OutputDataReceived += (sender, e) => { if (e.Data != null) Lines.Enqueue(e.Data); };
        node.BeginOutputReadLine();
        for (int i = 0; Lines.IsEmpty; i++)
        {
            if (node.HasExited || i > 1000) throw new InvalidOperationException("the server stand-in did not start");
            System.Threading.Thread.Sleep(10);
        }
    }

    public void Dispose() => node.Kill();
}

/// <summary>A second player in a room, playing the other side of the handshake.</summary>
sealed class Peer : IDisposable
{
    readonly SocketIOClient.SocketIO io;
    public readonly ConcurrentDictionary<string, string> Got = new ConcurrentDictionary<string, string>();
    public string Id, OpponentId;

    public Peer(string room)
    {
        io = new SocketIOClient.SocketIO(new Uri("http://127.0.0.1:9001" + room), new SocketIOOptions { Path = "/bowlingapp.io" });
        io.OnAny((ev, ctx) =>
        {
            // Keeps only the latest payload per event name, so tests see the last message of each
            // kind.
            Got[ev] = ctx.RawText;
            if (ev == "CONNECTED") Id = ctx.GetValue<string>(0);
            // The asker's id becomes OpponentId, and the reply carries it together with this
            // peer's own id so the server can pair them.
            if (ev == "WHOCANPLAY") Emit("ICANPLAY", OpponentId = ctx.GetValue<string>(0), Id);
            // Answers the profile request with a fixed opponent: Zed, 900 chips, ball 2, pin 3.
            if (ev == "OPPONENTDATA") Emit("MYDATA", OpponentId, "{\"ID\":7,\"Name\":\"Zed\",\"FBID\":\"\",\"Chips\":900,\"Ball\":2,\"Pin\":3}");
            return Task.CompletedTask;
        });
        io.ConnectAsync().Wait();
        while (Id == null) System.Threading.Thread.Sleep(10);
    }

    public void Emit(string ev, params object[] args) => io.EmitAsync(ev, args).Wait();
    public void Dispose()
    {
        io.DisconnectAsync().Wait();
        io.Dispose();
    }
}

/// <summary>What needs the game's servers, run against the stand-in.</summary>
public class OnlineTests : Host, IClassFixture<ServerProcess>
{
    readonly ServerProcess server;

    public OnlineTests(ServerProcess server) : base("http://127.0.0.1:9000")
    {
        this.server = server;
        Scenes.Boot();
        // Online start-up goes straight to the menu, and every test begins from there.
        Until(() => Printed("scene: MenuScene"));
    }

    static GameData Data => GameData.instance;

    public override void Dispose()
    {
        // Closes the game's socket before the engine reset, so no connection from one test stays
        // open into the next.
        if (ConnectionManager.instance != null) ConnectionManager.instance.Manager?.Close();
        base.Dispose();
    }

    /// <summary>From the menu into a room's lobby, searching for an opponent.</summary>
    static void Search(int room)
    {
        MainMenuController.instance.SelectRoom(room);
        Frames(0.5f);
        Find<LobbyManager>("Lobby").SearchOpponent();
    }

    static Peer Match()
    {
        // The peer is connected before the search starts, so it is already in the room to answer
        // WHOCANPLAY.
        var peer = new Peer("/europe");
        Search(2);
        Until(() => Printed("scene: GameScene"));
        return peer;
    }

    [Fact]
    public void StartUpOnlineLeadsToTheMenu()
    {
        Assert.True(Data.isOnline);
        Assert.NotNull(MainMenuController.instance);
    }

    [Fact]
    public void OnlineWinIsSentToTheServer()
    {
        Data.roomId = 2;
        Data.GamePrize = 2000;
        Data.NewScore(true);
        Until(() => server.Lines.ToArray() is var lines && Array.Exists(lines, l => l.Contains("\"Chips\":2000") && l.Contains("\"Score\":2000")));
    }

    [Fact]
    public void MatchmakingFillsTheOpponentOnBothSides()
    {
        using Peer other = new Peer("/europe");
        using Peer peer = Match();
        // These values come from the peer's MYDATA reply, and AiPlayer 0 marks a human opponent.
        Assert.Equal(("Zed", 900L, 2, 3, 0), (Data.opponentName, Data.opponentChips, Data.opponentBall, Data.opponentPin, Data.AiPlayer));
        // Both peers answer the search; only the first is paired.
        Assert.Contains("Player 1", Assert.Single(new[] { peer, other }, p => p.Got.ContainsKey("OPPONENTDATA")).Got["OPPONENTDATA"]);
        Assert.True(Data.opponentConnected);
    }

    [Fact]
    public void AloneInARoomAnAiOpponentIsMadeUp()
    {
        Search(4);
        // Steps of 0.5 s let engine time reach the AI timeout quickly. The match must start
        // between 10 and 40 engine seconds.
        Until(() => Printed("scene: GameScene"), 0.5f);
        Assert.InRange(Time.time, 10f, 40f);
        Assert.InRange(Data.AiPlayer, 1, 2);
        Assert.Equal("Player" + Data.opponentID, Data.opponentName);
        // An AI match runs without a connection manager.
        Assert.True(ConnectionManager.instance == null);
    }

    [Fact]
    public void MatchEventsReachBothSidesAndTheLeaverLoses()
    {
        using Peer peer = Match();
        Rigidbody ball = GameController.instance.Ball;
        // Switched to German culture after matching, so the dotted numbers in incoming and
        // outgoing payloads must not depend on culture.
        CultureInfo.CurrentCulture = new CultureInfo("de-DE");
        peer.Emit("SHOOT", peer.OpponentId, "{\"direction\":\"0,0,1\",\"shootTime\":\"0.5\"}");
        peer.Emit("CHANGEPOSITION", peer.OpponentId, 0.3);
        peer.Emit("CHANGEBALL", peer.OpponentId, 4);
        peer.Emit("CHANGEPIN", peer.OpponentId, 5);
        // The events arrive in order, so once the pin change lands, position, ball and shot have
        // been applied too.
        Until(() => Data.opponentPin == 5);
        Assert.Equal((0.3f, 4), (ball.transform.position.x, Data.opponentBall));
        // A shot of strength 0.5 gives the ball a speed of 20, the same as a local shot.
        Assert.True(ball.velocity.z == 20f && Printed("sound: FireBall"));

        ConnectionManager connection = ConnectionManager.instance;
        connection.SendShoot(new Vector3(0, 0, 1), 0.5f);
        connection.SendChangePosition(0.7f);
        connection.SendChangeBall(1);
        connection.SendChangePin(1);
        connection.SendLeave();
        // Leaving makes the local player lose, and the peer receives LEAVE.
        Until(() => peer.Got.ContainsKey("LEAVE") && Printed("sound: Lost"));
        Assert.Contains("0,0,1", peer.Got["SHOOT"]);
        Assert.Contains("0.5", peer.Got["SHOOT"]);
        Assert.Contains("0.7", peer.Got["CHANGEPOSITION"]);
        Assert.True(peer.Got.ContainsKey("CHANGEBALL") && peer.Got.ContainsKey("CHANGEPIN"));
    }

    [Fact]
    public void OpponentLeavingWinsTheMatch()
    {
        Peer peer = Match();
        // Disconnecting the peer counts as the opponent leaving: the game plays the win sound and
        // drops its connection manager.
        peer.Dispose();
        Until(() => Printed("sound: Win"));
        Assert.True(ConnectionManager.instance == null);
    }
}
