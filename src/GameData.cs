/*
 * Keeps player, opponent, room and catalogue state in one MonoBehaviour that survives scene loads,
 * and adds formatting and parsing helpers. Awake keeps the first instance and destroys later
 * copies. Start restores the saved user id, caches the NetManager and FacebookController
 * instances, and unlocks ball and pin 0. It then runs the connectivity check, which needs those
 * cached instances to exist first. The check either flags the game online and has the Facebook
 * controller check the user, or shows a dialog whose buttons call retryConnect or playOffline.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using System;
using System.Globalization;
using UnityEngine.SceneManagement;

namespace BowlingStars3D
{
    public class GameData : MonoBehaviour
    {
        public static GameData instance;

        #region player_variables
        [Header("Player Variables")]
        public long userID;
        public string userFBID = string.Empty;
        public Sprite userImage;
        public Texture2D uTexture;
        public string userName = "Player 1";
        public string userEmail = string.Empty;
        public long userScore = 0;
        public long userChips = 0;
        public string dailyBonus = "01-01-1979";
        public int userBall = 0, userPin = 0;
        public int mini1 = 3, mini2 = 3, mini3 = 3;
        public bool fbConnected;
        public long userRank = 999;
        public bool updateGui = true;
        #endregion
        #region opponent_variables
        [Header("Opponent Variables")]
        public long opponentID;
        public string opponentFBID = string.Empty;
        public Sprite opponentImage;
        public Texture2D opTexture;
        public Texture2D UserCleanTexture;
        public string opponentName = "Player 2";
        public long opponentChips = 0;
        public int opponentBall = 0, opponentPin = 0;
        public bool opponentConnected;
        #endregion

        #region general_variables
        [Header("General Variables")]
        public int AiPlayer = 1;
        public bool isOnline;

        [Serializable]
        public class Ball
        {
            public int BallId;
            public string Name;
            public float Power;
            public float Mass;
            public float MinSpeed;
            public int Price;
            public Sprite Image;
            public Texture Texture;
        }
        [Serializable]
        public class Pin
        {
            public int PinId;
            public string Name;
            public int Price;
            public Sprite Image;
            public Texture Texture;
        }

        public List<Ball> Balls;
        public List<Pin> Pins;
        public List<string> Messages;
        /// <summary>
        /// Ids of unlocked balls and pins; Start replaces both lists, so values set in the
        /// Inspector are discarded.
        /// </summary>
        public List<int> OpenBalls;
        public List<int> OpenPins;
        public RectTransform loadingBar;
        public Sprite[] loadingSprites;

        public bool shared = false, invited = false;
        [Header("Room Data")]
        public int roomId;
        public int entryFee;
        public int GamePrize;
        public Texture2D[] AlleyTextures;
        public bool RoomsMenu;
        #endregion
        #region server_variables
        [Header("Server Variables")]
        public string serverUrl = "https://bowling-server.example:9000/bowlingapp/";


        /// <summary>
        /// Stays null until Start builds it with a JSON content type.
        /// </summary>
        public Dictionary<string, string> headers;
        NetManager netManager;
        FacebookController fbManager;
        #endregion
        void Awake()
        {
            if (instance == null)
            {
                DontDestroyOnLoad(this.gameObject);
                instance = this;
            }
            else if (instance != this)
            {
                Destroy(this.gameObject);
            }
            // This still runs on a duplicate that is about to be destroyed.
            Application.targetFrameRate = 60;

        }
        void Start()
        {
            Screen.sleepTimeout = SleepTimeout.NeverSleep;


            // A stored value that is not a valid long makes this throw; a missing key yields id 0.
            userID = long.Parse(PlayerPrefs.GetString("userid", "0"));

            uTexture = new Texture2D(128, 128, TextureFormat.ARGB32, false);
            opTexture = new Texture2D(128, 128, TextureFormat.ARGB32, false);

            netManager = NetManager.instance;
            fbManager = FacebookController.instance;

            headers = new Dictionary<string, string>();
            headers.Add("Content-Type", "application/json");

            // Cycles loadingSprites on loadingBar at six frames per second.
            LeanTween.play(loadingBar, loadingSprites).setFrameRate(6f);

            OpenBalls = new List<int>();
            OpenPins = new List<int>();

            OpenBalls.Add(0);
            OpenPins.Add(0);

            checkInternet();
        }
        void OnGUI()
        {
        }
        public void checkInternet()
        {
            StopCoroutine(netManager.isOnline(null));
            // The callback receives the online result: true marks the game online and starts the
            // Facebook user check, false opens the connection dialog.
            StartCoroutine(
                netManager.isOnline(result =>
                {
                    if (result)
                    {
                        isOnline = true;
                        fbManager.checkUser();
                    }
                    else
                    {
                        showConnectionDialog();
                    }
                })
            );
        }
        void showConnectionDialog()
        {
            // GameObject.Find returns null when no active object has this name, and the next call
            // would then throw.
            GameObject ConnectionDialog = GameObject.Find("ConnectionDialog");
            // Grows the dialog from its current scale to full size over 0.4 seconds with an
            // overshooting ease.
            LeanTween.scale(ConnectionDialog.GetComponent<RectTransform>(), new Vector3(1f, 1f, 1f), 0.4f).setEase(LeanTweenType.easeOutBack);
        }
        public void retryConnect(GameObject parent)
        {
            // The dialog shrinks to zero over 0.2 seconds before the check reruns, so it is hidden
            // while the result is awaited.
            LeanTween.scale(parent.GetComponent<RectTransform>(), new Vector3(0f, 0f, 0f), 0.2f).setOnComplete(() => {

                checkInternet();
            });
        }
        public void playOffline(GameObject parent)
        {
            // Loads the game scene only after the dialog has finished shrinking.
            LeanTween.scale(parent.GetComponent<RectTransform>(), new Vector3(0f, 0f, 0f), 0.2f).setOnComplete(() => {
                SceneManager.LoadScene("GameScene");
            });
        }
        public void NewScore(bool positive)
        {
            // A nonzero roomId marks a room match. For example, with GamePrize 500 a room win
            // takes score from 1000 to 1500 and chips from 200 to 700; a loss only syncs the
            // current values.
            if (roomId != 0)
            {
                //ONLINE
                if (positive)
                {

                    userScore += GamePrize;
                    userChips += GamePrize;


                    netManager.updateUserData();
                }
                else
                {
                    netManager.updateUserData();
                }

            }
            else
            {
                //OFFLINE
                if (positive)
                {
                    // An offline win adds chips but no score, and an offline loss sends nothing to
                    // the server.
                    userChips += GamePrize;
                    netManager.updateUserData();
                }
            }
        }
        public string ShortString(long number)
        {
            string result = string.Empty;

            // Negative numbers also land here and print in full.
            if (number < 1000)
            {
                result = number.ToString();
            }
            else if (number >= 1000 && number <= 999999)
            {
                // The "##,#" format rounds to a whole number and uses current-culture group
                // separators. For example, 12345 becomes 12.345 and prints as "12K"; 3400000 takes
                // the next branch and prints as "3M".
                result = (((float)number) / 1000).ToString("##,#") + "K";
            }
            else if (number >= 1000000)

            {
                result = (((float)number) / 1000000).ToString("##,#") + "M";
            }
            else

            {
                result = "1B+";
            }
            return result;
        }
        #region Vector3_String
        public string Vector3ToString(Vector3 v)
        {
            // Invariant culture keeps the decimal point as a dot, so a culture's decimal comma
            // cannot clash with the comma separator, and StringToVector3 can read the text back.
            return v.x.ToString(CultureInfo.InvariantCulture) + "," + v.y.ToString(CultureInfo.InvariantCulture) + "," + v.z.ToString(CultureInfo.InvariantCulture);
        }
        public Vector3 StringToVector3(string s)
        {
            // The input needs at least three comma-separated parts; fewer throw an index error,
            // and any extra parts are ignored.
            string[] Points = s.Split(",".ToCharArray());
            return new Vector3(
                float.Parse(Points[0], CultureInfo.InvariantCulture),
                float.Parse(Points[1], CultureInfo.InvariantCulture),
                float.Parse(Points[2], CultureInfo.InvariantCulture)
            );
        }
        #endregion
        public void ResetOpponentData()
        {
            opponentID = 0;
            opponentFBID = string.Empty;
            opponentName = "Player 2";
            opponentConnected = false;
            // Rebuilds the default portrait from UserCleanTexture with a centred pivot; the
            // texture must be at least 128 by 128 for this rect.
            opponentImage = Sprite.Create(UserCleanTexture, new Rect(0f, 0f, 128f, 128f), new Vector2(0.5f, 0.5f));
            opponentChips = 0;
            opponentBall = 0;
            opponentPin = 0;
        }
        #region SINGLEPLAYER
        #endregion
    }
}
