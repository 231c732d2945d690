/*
 * Keeps one instance alive across scenes. When asked, it records a signed-in user's Facebook id,
 * starts loading their picture and then opens the menu.
 */
using Facebook.Unity;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace BowlingStars3D
{
    public class FacebookController : MonoBehaviour
    {
        public static FacebookController instance;

        void Awake()
        {
            if (instance == null)
            {
                DontDestroyOnLoad(gameObject);
                instance = this;
            }
            else if (instance != this)
            {
                // A later copy destroys its whole GameObject, along with every other component on
                // it.
                Destroy(gameObject);
            }
        }
        /// <summary>
        /// A signed-in user brings the Facebook id and picture; either way the menu comes next.
        /// </summary>
        public void checkUser()
        {
            if (FB.IsLoggedIn)
            {
                GameData.instance.fbConnected = true;
                GameData.instance.userFBID = AccessToken.CurrentAccessToken.UserId;
                // The coroutine runs on this persistent object, so the menu load does not stop the
                // picture download.
                StartCoroutine(NetManager.instance.LoadUserPicture("user"));
            }
            SceneManager.LoadScene("MenuScene");
        }
    }
}
