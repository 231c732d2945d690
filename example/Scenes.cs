// The host's part: builds each scene's objects with their fields set as a scene would, with blank
// sprites, clips and textures, and both servers on this machine.
using System.Linq;
using BowlingStars3D;
using UnityEngine;
using UnityEngine.UI;

public static class Scenes
{
    /// <summary>
    /// These are defaults, which Program replaces from its arguments before Boot copies them into
    /// GameData.
    /// </summary>
    public static string ServerUrl = "http://127.0.0.1:9000/bowlingapp/";
    public static string MatchUrl = "http://127.0.0.1:9001/bowlingapp.io/";
    public static string UserName = "Player 1";

    /// <summary>
    /// Blank sprites take their texture's name through Sprite.Create, so `show` prints names such
    /// as Medal2.
    /// </summary>
    static Texture2D Texture(string name) => new Texture2D(128, 128, TextureFormat.ARGB32, false) { name = name };
    static Sprite Blank(string name) => Sprite.Create(Texture(name), new Rect(0, 0, 128, 128), new Vector2(0.5f, 0.5f));
    /// <summary>
    /// Blanks("Room", 5) gives Room0 to Room4.
    /// </summary>
    static Sprite[] Blanks(string name, int count) => Enumerable.Range(0, count).Select(i => Blank(name + i)).ToArray();
    static AudioClip Clip(string name) => new AudioClip { name = name };

    /// <summary>
    /// Scale 0 hides an object until a tween grows it to full size, as GuiController does with the
    /// win and lost dialogs.
    /// </summary>
    static GameObject Make(string name, Transform parent = null, float scale = 1f)
    {
        GameObject o = new GameObject(name);
        o.transform.parent = parent;
        o.transform.localScale = new Vector3(scale, scale, scale);
        return o;
    }

    /// <summary>
    /// Each call makes its own GameObject. The component's Awake runs inside AddComponent, so
    /// fields assigned afterwards are in place by Start on the next frame but not during Awake.
    /// </summary>
    static T Add<T>(string name, Transform parent = null) where T : Component, new() => Make(name, parent).AddComponent<T>();

    public static void Boot()
    {
        // Set first, so every later LoadScene builds its objects here, after the engine has
        // removed the previous scene's objects that were not kept.
        Engine.SceneLoaded = Load;
        GameObject data = Make("GameData");
        // NetManager's Awake marks this object to survive scene loads, so GameData and every other
        // component on it persist with it.
        data.AddComponent<NetManager>();
        data.AddComponent<FacebookController>();
        GameData game = data.AddComponent<GameData>();
        game.serverUrl = ServerUrl;
        game.userName = UserName;
        game.loadingBar = Add<Image>("LoadingBar").GetComponent<RectTransform>();
        game.loadingSprites = Blanks("Loading", 4);
        game.UserCleanTexture = Texture("UserClean");

        GameObject audio = Make("AudioManager");
        // The four sources are added before AudioManager, so they already exist when its Awake
        // runs. Only the second gets a clip here.
        for (int i = 0; i < 4; i++) audio.AddComponent<AudioSource>();
        audio.GetComponents<AudioSource>()[1].clip = Clip("Roll");
        AudioManager sound = audio.AddComponent<AudioManager>();
        // Eleven clips, Pins0 to Pins10.
        sound.PinsSounds = Enumerable.Range(0, 11).Select(i => Clip("Pins" + i)).ToArray();
        sound.FireBallEffect = Clip("FireBall");
        sound.KnockDowmEffect = Clip("KnockDown");
        sound.ClickEffect = Clip("Click");
        sound.Dialog = Clip("Dialog");
        sound.CollectEffect = Clip("Collect");
        sound.MenuMusic = Clip("MenuMusic");
        sound.GameMusic = Clip("GameMusic");
        sound.WinMusic = Clip("Win");
        sound.LostEffect = Clip("Lost");

        Add<AdsManager>("AdsManager");
        // Stays at scale 0, so it is invisible until something scales it up.
        Make("ConnectionDialog", scale: 0f);
    }

    static void Load(string scene)
    {
        // Any other scene name builds nothing.
        if (scene == "MenuScene") Menu();
        if (scene == "LobbyScene") Lobby();
        if (scene == "GameScene") Game();
    }

    static void Menu()
    {
        MainMenuController menu = Add<MainMenuController>("MainMenu");
        menu.Alert = Make("Alert", scale: 0f).GetComponent<RectTransform>();
        menu.AlertText = Add<Text>("AlertText", menu.Alert);
        menu.RoomsList = Make("RoomsList");
        // Hidden until MainMenuController.Start finds GameData.RoomsMenu set and shows it.
        menu.RoomsList.SetActive(false);
        // Indexed by room minus one: SelectRoom(3) gives an entry fee of 5000 and a prize of
        // 10000.
        menu.RoomFees = new[] { 500, 1000, 5000, 10000, 50000 };
        // Each row is a name, a score and a Facebook id, with empty strings where a value is
        // absent. Only the third row has an id.
        string[][] rows = { new[] { "Ann", "90000", "" }, new[] { "", "5000", "" }, new[] { "Bob", "1200", "4242" }, new[] { "Cy", "800", "" } };
        for (int i = 0; i < rows.Length; i++)
        {
            // Makes objects TopUser1 to TopUser4 with ids 1000 to 1003. Child names such as Name
            // repeat across rows, so GameObject.Find returns only the first row's.
            TopUserController row = Add<TopUserController>("TopUser" + (i + 1));
            row.UserPosition = Add<Text>("Position", row.transform);
            row.UserName = Add<Text>("Name", row.transform);
            row.UserScore = Add<Text>("Score", row.transform);
            row.UserPicture = Add<Image>("Picture", row.transform);
            row.MedalImage = Add<Image>("Medal", row.transform);
            row.MedalImages = Blanks("Medal", 4);
            row.uPosition = i + 1;
            row.uId = (1000 + i).ToString();
            row.uName = rows[i][0];
            row.uScore = rows[i][1];
            row.uFbid = rows[i][2];
        }
    }

    static void Lobby()
    {
        // The lobby's connection goes to the second server, MatchUrl, not to the address GameData
        // uses.
        Add<ConnectionManager>("ConnectionManager").serverUrl = MatchUrl;
        LobbyManager lobby = Add<LobbyManager>("Lobby");
        lobby.PrizeText = Add<Text>("Prize");
        lobby.RoomText = Add<Text>("RoomName", Add<Image>("RoomBanner").transform);
        lobby.RoomsImages = Blanks("Room", 5);
        lobby.RoomImage = Add<Image>("RoomImage");
        lobby.UserName = Add<Text>("UserName");
        lobby.UserChips = Add<Text>("UserChips");
        lobby.OpponentName = Add<Text>("OpponentName");
        lobby.OpponentChips = Add<Text>("OpponentChips");
        // The opponent's details and the VS mark start hidden.
        lobby.OpponentName.gameObject.SetActive(false);
        lobby.OpponentChips.gameObject.SetActive(false);
        lobby.UserImage = Add<Image>("UserImage");
        lobby.OpponentImage = Add<Image>("OpponentImage");
        lobby.VS = Make("VS");
        lobby.VS.SetActive(false);
        lobby.VSFX = Make("VSFX").GetComponent<RectTransform>();
        lobby.PanelsBackground = Add<CanvasGroup>("PanelsBackground").GetComponent<RectTransform>();
        lobby.ButtonsPanel = Make("Buttons").GetComponent<RectTransform>();
        lobby.OpponentPanel = Make("OpponentPanel").GetComponent<RectTransform>();
        lobby.AvatarHolder = Make("AvatarHolder").GetComponent<RectTransform>();
        lobby.AvatarImage = Add<Image>("Avatar", lobby.AvatarHolder);
        // Avatar is the RectTransform of the same object as AvatarImage, which is a child of
        // AvatarHolder.
        lobby.Avatar = lobby.AvatarImage.GetComponent<RectTransform>();
        lobby.Avatars = Blanks("Avatar", 9);
    }

    static void Game()
    {
        GameController game = Add<GameController>("GameController");
        game.Ball = Add<Rigidbody>("Ball");
        GuiController gui = Add<GuiController>("Gui");
        gui.WinDialog = Make("WinDialog", scale: 0f).GetComponent<RectTransform>();
        gui.LostDialog = Make("LostDialog", scale: 0f).GetComponent<RectTransform>();
        // The camera follows the ball's transform, the one GameController moves on a shot or a
        // received position.
        Add<CameraFollower>("Camera").player = game.Ball.transform;
    }
}
