using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

namespace BowlingStars3D
{
    public class MainMenuController : MonoBehaviour
    {
        public static MainMenuController instance;

        public RectTransform Alert;
        public Text AlertText;
        public GameObject RoomsList;
        // Entry fee of rooms 1 to 5.
        public int[] RoomFees;

        void Awake()
        {
            instance = this;
        }
        void Start()
        {
            // Set by the lobby's back button, so the menu opens on the rooms list once.
            if (GameData.instance.RoomsMenu)
            {
                GameData.instance.RoomsMenu = false;
                RoomsList.SetActive(true);
            }
        }
        /// <summary>
        /// "collect" adds the chips to the user's and sends them to the server.
        /// </summary>
        public void ShowAlert(string kind, int chips)
        {
            GameData data = GameData.instance;
            AlertText.text = kind + " " + chips.ToString("##,#");
            if (kind == "collect")
            {
                data.userChips += chips;
                NetManager.instance.updateUserData();
                AudioManager.instance.PlayMenuEffect(SoundEffects.Collect);
            }
            LeanTween.scale(Alert, new Vector3(1f, 1f, 1f), 0.4f).setEase(LeanTweenType.easeOutBack);
        }
        /// <summary>
        /// Room buttons 1 to 5: both players pay the entry fee, and the winner takes the two.
        /// </summary>
        public void SelectRoom(int room)
        {
            GameData data = GameData.instance;
            AudioManager.instance.PlayMenuEffect(SoundEffects.Click);
            data.roomId = room;
            data.entryFee = RoomFees[room - 1];
            data.GamePrize = data.entryFee * 2;
            SceneManager.LoadScene("LobbyScene");
        }
    }
}
