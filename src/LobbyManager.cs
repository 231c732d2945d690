/*
 * Runs the lobby screen between choosing a room and playing a match. Start fills the prize, player
 * and room visuals from the shared GameData singleton and fades out a covering panel.
 * SearchOpponent charges the entry fee, slides the opponent panel in, then starts a looping avatar
 * shuffle and the connection. SearchingAnimation restarts itself each cycle until
 * GameData.opponentConnected is set, then StartGame reveals the opponent, animates the chips into
 * the prize and loads GameScene. BackToMenu instead sets a flag on GameData and returns to
 * MenuScene.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

namespace BowlingStars3D
{
    public class LobbyManager : MonoBehaviour
    {
        public Text PrizeText, RoomText;
        public Sprite[] RoomsImages;
        public Image RoomImage;
        public Text UserName, UserChips;
        public Text OpponentName, OpponentChips;
        public Image UserImage, OpponentImage;
        public GameObject VS;
        public RectTransform VSFX;
        public RectTransform PanelsBackground;
        public RectTransform ButtonsPanel;
        public RectTransform OpponentPanel;
        public RectTransform AvatarHolder;
        public RectTransform Avatar;
        public Image AvatarImage;
        public Sprite[] Avatars;
        /// <summary>
        /// The field shares its type's name, so Start has to reach the singleton through the
        /// namespace-qualified BowlingStars3D.GameData.
        /// </summary>
        GameData GameData;
        ConnectionManager Connection;
        AudioManager Sfx;
        void Start()
        {
            // All three singletons are cached here, so their instances must already exist when
            // this scene starts.
            GameData = BowlingStars3D.GameData.instance;
            Connection = ConnectionManager.instance;
            Sfx = AudioManager.instance;
            // The "##,#" format groups thousands, so 12500 shows as "12,500" under a culture that
            // uses comma grouping; a value of 0 produces empty text.
            PrizeText.text = "Prize: <color=yellow><size=32>" + GameData.GamePrize.ToString("##,#") + "</size></color>";
            UserName.text = GameData.userName;
            UserChips.text = GameData.entryFee.ToString("##,#");
            UserImage.sprite = GameData.userImage;
            // Room ids 1 to 5 select RoomsImages[roomId - 1]; any other id leaves the room text,
            // image and colour as set in the scene.
            switch (GameData.roomId)
            {
                case 1:
                    RoomText.text = "Egypt";
                    RoomImage.sprite = RoomsImages[0];
                    // The tint goes on the Image of RoomText's parent, so that parent must carry
                    // an Image component.
                    RoomText.transform.parent.GetComponent<Image>().color = new Color(1, 0.4f, 0, 1);
                    break;
                case 2:
                    RoomText.text = "London";
                    RoomImage.sprite = RoomsImages[1];
                    RoomText.transform.parent.GetComponent<Image>().color = new Color(0, 0.4f, 1, 1);
                    break;
                case 3:
                    RoomText.text = "Tokyo";
                    RoomImage.sprite = RoomsImages[2];
                    RoomText.transform.parent.GetComponent<Image>().color = new Color(0, 1, 0, 1);
                    break;
                case 4:
                    RoomText.text = "Las Vegas";
                    RoomImage.sprite = RoomsImages[3];
                    RoomText.transform.parent.GetComponent<Image>().color = new Color(1, 1, 0, 1);
                    break;
                case 5:
                    RoomText.text = "Sidney";
                    RoomImage.sprite = RoomsImages[4];
                    RoomText.transform.parent.GetComponent<Image>().color = new Color(1, 0, 0, 1);
                    break;
            }
            PanelsBackground.gameObject.SetActive(true);
            PanelsBackground.GetComponent<CanvasGroup>().alpha = 1;
            // Fades the panel from fully opaque to transparent over one second, then hides it and
            // leaves its group at 0.65 alpha while inactive.
            LeanTween.alphaCanvas(PanelsBackground.GetComponent<CanvasGroup>(), 0, 1).setOnComplete(()=>
            {
                PanelsBackground.gameObject.SetActive(false);
                PanelsBackground.GetComponent<CanvasGroup>().alpha = 0.65f;
            });
        }
        public void SearchOpponent()
        {
            Sfx.PlayMenuEffect(SoundEffects.Click);
            ButtonsPanel.gameObject.SetActive(false);
            // The fee is taken from the local chip count before any connection attempt is made.
            GameData.userChips -= GameData.entryFee;
            VS.SetActive(true);
            LeanTween.moveY(OpponentPanel, -200, 0.5f).setEase(LeanTweenType.easeOutBack).setOnComplete(()=>
            {
                SearchingAnimation();
                // Connect runs only once the panel has finished sliding, right after the first
                // shuffle cycle has begun.
                Connection.Connect();
            });
        }
        /// <summary>
        /// One cycle takes about 0.6 seconds: the avatar slides to 0, the VS effect sweeps to 200
        /// and snaps back to -200, and the avatar slides out to 500. The connection flag is checked
        /// only at the end of each cycle.
        /// </summary>
        public void SearchingAnimation()
        {
            LeanTween.moveX(Avatar, 0, 0.3f).setEase(LeanTweenType.easeOutCirc).setOnComplete(() =>
              { 
                  LeanTween.moveX(VSFX, 200, 0.5f).setOnComplete(()=> 
                  {
                      VSFX.localPosition = new Vector3(-200, 0, 0);
                  });
                  // The opponent slot keeps the sprite that was just shown, so the shuffle looks
                  // like a run of candidates.
                  OpponentImage.sprite = AvatarImage.sprite;
                  LeanTween.moveX(Avatar, 500, 0.3f).setEase(LeanTweenType.easeInCirc).setOnComplete(() =>
                  {
                      // Range with int arguments excludes the upper bound, so indices 0 to 8 are
                      // drawn and Avatars needs at least nine sprites.
                      AvatarImage.sprite = Avatars[UnityEngine.Random.Range(0, 9)];
                      Avatar.localPosition = new Vector3(-500, 0, 0);
                      if (GameData.opponentConnected)
                      {
                          StartGame();
                      }
                      else
                      {
                          SearchingAnimation();
                      }

                  });

              });
        }
        /// <summary>
        /// The user chips wait 1.5 s and drop for 0.5 s, then show the prize. After another 1 s
        /// they rise for 0.5 s, so GameScene loads about 3.5 s after this call.
        /// </summary>
        void StartGame()
        {
            OpponentName.gameObject.SetActive(true);
            OpponentChips.gameObject.SetActive(true);
            OpponentName.text = GameData.opponentName;
            OpponentChips.text = GameData.entryFee.ToString("##,#");
            OpponentImage.sprite = GameData.opponentImage;
            LeanTween.moveX(OpponentName.GetComponent<RectTransform>(), 10, 0.3f).setEase(LeanTweenType.easeOutBack);
            LeanTween.moveX(OpponentChips.GetComponent<RectTransform>(), 0, 0.3f).setEase(LeanTweenType.easeOutBack);
            LeanTween.moveY(OpponentChips.GetComponent<RectTransform>(), 200, 0.5f).setDelay(1.5f);
            LeanTween.moveY(UserChips.GetComponent<RectTransform>(), -200, 0.5f).setOnComplete(() =>
            {
                OpponentChips.gameObject.SetActive(false);
                UserChips.text = GameData.GamePrize.ToString("##,#");
                LeanTween.moveY(UserChips.GetComponent<RectTransform>(), 600, 0.5f).setOnComplete(()=> 
                {
                    Sfx.PlayMenuEffect(SoundEffects.Collect);
                    SceneManager.LoadScene("GameScene");
                }).setDelay(1);
            }).setDelay(1.5f);
        }
        public void BackToMenu()
        {
            // The flag stays on the persistent GameData object, so MenuScene can read it after the
            // scene change.
            GameData.RoomsMenu = true;
            SceneManager.LoadScene("MenuScene"); 
        }
    }
}
