/*
 * Runs the game with its servers unreachable and checks what still works: the connection dialog,
 * offline play, scoring, number and vector formatting, lobby, sound, ads, leaderboard, camera and
 * shots. Each test starts from a fresh boot with user id 42 stored. Tests drive the engine by hand
 * through the host's frame helpers, so game time advances only when a test steps it. They read
 * results from game state, scene objects and the engine's printed output lines.
 */
using System.Globalization;
using System.Linq;
using BowlingStars3D;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>What runs with the game's servers closed.</summary>
public class OfflineTests : Host
{
    /// <summary>
    /// Port 1 on the loopback address has no listener, so every server request fails and the game
    /// takes its offline path.
    /// </summary>
    public OfflineTests() : base("http://127.0.0.1:1")
    {
        // Set before Boot so start-up reads it back as the numeric user id checked in the first
        // test.
        PlayerPrefs.SetString("userid", "42");
        Scenes.Boot();
    }

    static GameData Data => GameData.instance;
    static Vector3 Scale(string name) => GameObject.Find(name).transform.localScale;
    /// <summary>
    /// Two decimals absorb float noise from the camera's smoothing, so positions can be compared as
    /// exact tuples.
    /// </summary>
    static (double, double, double) Rounded(Vector3 v) => (System.Math.Round(v.x, 2), System.Math.Round(v.y, 2), System.Math.Round(v.z, 2));

    static void Load(string scene)
    {
        SceneManager.LoadScene(scene);
        // Half a second of 0.1 s steps gives the loaded scene's objects time to start before the
        // test touches them.
        Frames(0.5f);
    }

    [Fact]
    public void StartUpOfflineShowsTheConnectionDialog()
    {
        // The dialog counts as shown when its x scale reaches 1 and as hidden at 0.
        Until(() => Scale("ConnectionDialog").x == 1f);
        Assert.Equal(42, Data.userID);
        Assert.Equal(new[] { 0 }, Data.OpenBalls);
        Assert.Equal(new[] { 0 }, Data.OpenPins);
        Assert.StartsWith("Loading", Find<UnityEngine.UI.Image>("LoadingBar").sprite.name);

        GameObject dialog = GameObject.Find("ConnectionDialog");
        // Retrying while still offline first hides the dialog, then shows it again once the retry
        // fails, so both waits are needed in this order.
        Data.retryConnect(dialog);
        Until(() => dialog.transform.localScale.x == 0f);
        Until(() => dialog.transform.localScale.x == 1f);

        Data.playOffline(dialog);
        Until(() => Printed("scene: GameScene"));
    }

    [Theory]
    [InlineData(2, true, 1000, 1000)]
    [InlineData(2, false, 0, 0)]
    [InlineData(0, true, 0, 1000)]
    [InlineData(0, false, 0, 0)]
    public void NewScorePaysTheWinner(int room, bool won, long score, long chips)
    {
        // A single 0.1 s step lets the booted singletons initialise before their fields are set.
        Frames(0.1f);
        Data.roomId = room;
        Data.GamePrize = 1000;
        // In room 2 a win adds the 1000 prize to both score and chips, and a loss adds nothing. In
        // room 0 a win pays chips but leaves the score at 0.
        Data.NewScore(won);
        Assert.Equal(score, Data.userScore);
        Assert.Equal(chips, Data.userChips);
    }

    [Theory]
    [InlineData(999, "999")]
    [InlineData(12000, "12K")]
    [InlineData(1234567, "1M")]
    public void ShortStringAbbreviates(long number, string text) => Assert.Equal(text, Data.ShortString(number));

    [Fact]
    public void VectorsAndOpponentReset()
    {
        Frames(0.1f);
        // German culture uses a decimal comma, so the round trip must still return exact
        // components however the current culture formats numbers.
        CultureInfo.CurrentCulture = new CultureInfo("de-DE");
        Vector3 v = Data.StringToVector3(Data.Vector3ToString(new Vector3(1.5f, -2f, 30f)));
        Assert.Equal((1.5f, -2f, 30f), (v.x, v.y, v.z));
        Data.opponentName = "Zed";
        Data.opponentConnected = true;
        Data.opponentBall = 3;
        Data.ResetOpponentData();
        Assert.Equal(("Player 2", false, 0), (Data.opponentName, Data.opponentConnected, Data.opponentBall));
        Assert.Equal("UserClean", Data.opponentImage.name);
    }

    [Theory]
    [InlineData(1, "Egypt", "1,000")]
    [InlineData(2, "London", "2,000")]
    [InlineData(3, "Tokyo", "10,000")]
    [InlineData(4, "Las Vegas", "20,000")]
    [InlineData(5, "Sidney", "100,000")]
    public void RoomButtonOpensTheLobby(int room, string name, string prize)
    {
        Load("MenuScene");
        MainMenuController.instance.SelectRoom(room);
        Frames(0.5f);
        Assert.Equal(name, Find<UnityEngine.UI.Text>("RoomName").text);
        Assert.Contains(prize, Find<UnityEngine.UI.Text>("Prize").text);
    }

    [Fact]
    public void LobbySearchesStartsTheGameAndGoesBack()
    {
        Load("MenuScene");
        MainMenuController.instance.SelectRoom(2);
        Frames(0.5f);
        Find<LobbyManager>("Lobby").BackToMenu();
        Frames(0.5f);
        Assert.True(GameObject.Find("RoomsList").activeSelf);

        MainMenuController.instance.SelectRoom(2);
        Frames(0.5f);
        Data.userChips = 5000;
        Find<LobbyManager>("Lobby").SearchOpponent();
        // Searching in room 2 takes 1000 of the 5000 chips up front, before any opponent is found.
        Assert.Equal(4000, Data.userChips);
        Frames(2f);
        Assert.StartsWith("Avatar", Find<UnityEngine.UI.Image>("OpponentImage").sprite.name);

        // Setting these fields stands for an opponent arriving. The lobby picks up the name within
        // two seconds, and the game scene follows about three seconds later.
        Data.opponentName = "Zed";
        Data.opponentConnected = true;
        Frames(2f);
        Assert.Equal("Zed", Find<UnityEngine.UI.Text>("OpponentName").text);
        Frames(3f);
        Assert.True(Printed("scene: GameScene"));
    }

    [Fact]
    public void SoundsPlayOnTheirSources()
    {
        Frames(0.1f);
        AudioManager audio = AudioManager.instance;
        AudioSource[] sources = audio.GetComponents<AudioSource>();
        audio.PlayAmbient(AmbientMusic.GameAmbient);
        // The first AudioSource carries looping ambient music, and the second carries in-game
        // effects such as the rolling ball.
        Assert.Equal(("GameMusic", true), (sources[0].clip.name, sources[0].loop));
        audio.PlayAmbient(AmbientMusic.MenuMusic);
        Assert.Equal("MenuMusic", sources[0].clip.name);

        audio.InGameEffect(InGameSounds.FireBall);
        Assert.True(Printed("sound: FireBall") && sources[1].isPlaying);
        audio.StopRolling();
        Assert.False(sources[1].isPlaying);
        // The pins-down effect takes the fallen pin count, so 7 plays the "Pins7" clip.
        audio.InGameEffect(InGameSounds.PinsDown, 7);
        audio.PlayMenuEffect(SoundEffects.Click);
        Assert.True(Printed("sound: Pins7") && Printed("sound: Click"));
    }

    [Fact]
    public void AdsCacheShowAndReward()
    {
        Frames(0.3f);
        AdsManager ads = AdsManager.instance;
        // After 0.3 s of frames both ad networks have cached an interstitial and a rewarded video.
        Assert.True(ads.hasCBInterstitial && ads.hasALInterstitial && ads.hasCBRewardedVideo && ads.hasALRewardedVideo);
        Load("MenuScene");

        ads.ChartboostRewarded();
        ads.ApplovinRewarded();
        Frames(0.5f);
        // The two rewards together bring the chips from 0 to 5000, and each reward shows the alert
        // and plays the collect sound.
        Assert.Equal(5000, Data.userChips);
        Assert.Equal(1f, Scale("Alert").x);
        Assert.True(Printed("sound: Collect"));

        ads.ChartboostInterstitial();
        ads.ApplovinInterstitial();
        // Showing an interstitial uses up its cache. Another 0.3 s of frames loads a new one.
        Assert.False(ads.hasCBInterstitial || ads.hasALInterstitial);
        Frames(0.3f);
        Assert.True(ads.hasCBInterstitial && ads.hasALInterstitial);
    }

    [Fact]
    public void LeaderboardRowsShowMedalsAndNames()
    {
        Load("MenuScene");
        TopUserController[] rows = Enumerable.Range(1, 4).Select(i => Find<TopUserController>("TopUser" + i)).ToArray();
        // Rows are found by name, TopUser1 to TopUser4, and each row gets its own medal sprite,
        // Medal0 to Medal3.
        Assert.Equal(new[] { "Medal0", "Medal1", "Medal2", "Medal3" }, rows.Select(r => r.MedalImage.sprite.name));
        Assert.Equal(new[] { "Ann", "Player1001" }, rows.Take(2).Select(r => r.UserName.text));
        Assert.Equal(("3", "1200"), (rows[2].UserPosition.text, rows[2].UserScore.text));
    }

    [Fact]
    public void CameraStopsAtMaxZAndTurnsForTheOpponent()
    {
        Load("GameScene");
        Transform camera = GameObject.Find("Camera").transform;
        GameController.instance.Ball.transform.position = new Vector3(0, 0, 100);
        Frames(2f);
        // With the ball at z 100 the camera stops at z 18 and keeps facing straight down the lane.
        Assert.Equal((0, -0.45, 18), Rounded(camera.position));
        Assert.Equal(0f, camera.eulerAngles.y);

        GameController.instance.myTurn = false;
        GameController.instance.Ball.transform.position = new Vector3(0, 0, 5);
        Frames(2f);
        Assert.Equal((0.05, 0, 5), Rounded(camera.position));
        // On the opponent's turn the camera follows the ball at its own z and turns to 350
        // degrees, 10 degrees left of straight.
        Assert.Equal(350f, camera.eulerAngles.y);
    }

    [Fact]
    public void ShotRollsTheBallAndResultsShowTheirDialogs()
    {
        Load("GameScene");
        GameController.instance.PlayerShoot(new Vector3(0, 0, 1), 0.5f);
        Frames(0.5f);
        // Half a second after a shot of strength 0.5 the ball is near z 10, a speed of 20 units
        // per second. The comparison uses one decimal of precision.
        Assert.Equal(10f, GameController.instance.Ball.transform.position.z, 1);
        Assert.True(Printed("sound: FireBall") && GameObject.Find("Camera").transform.position.z > 5f);
        GameController.instance.ReceivedPosition(0.3f);
        Assert.Equal(0.3f, GameController.instance.Ball.transform.position.x);

        Data.GamePrize = 1000;
        GuiController.instance.showWin();
        GuiController.instance.showLost();
        Frames(0.5f);
        Assert.Equal((1f, 1f), (Scale("WinDialog").x, Scale("LostDialog").x));
        Assert.True(Printed("sound: Win") && Printed("sound: Lost"));
        // Only the win dialog pays the prize, so chips end at the 1000 prize even though the loss
        // dialog was also shown.
        Assert.Equal(1000, Data.userChips);
    }
}
