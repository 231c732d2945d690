/*
 * Shows the win or lost dialog by scaling it up, plays the matching sound and passes the result to
 * GameData.NewScore.
 */
using UnityEngine;

namespace BowlingStars3D
{
    public class GuiController : MonoBehaviour
    {
        public static GuiController instance;

        public RectTransform WinDialog, LostDialog;

        void Awake()
        {
            instance = this;
        }
        public void showWin()
        {
            ShowResult(WinDialog, InGameSounds.Win, true);
        }
        public void showLost()
        {
            ShowResult(LostDialog, InGameSounds.Lost, false);
        }
        void ShowResult(RectTransform dialog, InGameSounds sound, bool won)
        {
            // Scenes build these dialogs at scale 0, so this tween is what makes them visible.
            LeanTween.scale(dialog, new Vector3(1f, 1f, 1f), 0.4f).setEase(LeanTweenType.easeOutBack);
            AudioManager.instance.InGameEffect(sound);
            GameData.instance.NewScore(won);
        }
    }
}
