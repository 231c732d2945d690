using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using SocketIO.JSON;
using UnityEngine;

namespace BowlingStars3D
{
    /// <summary>
    /// Talks to the game's web server for GameData: the online check, the user's data and the
    /// Facebook pictures.
    /// </summary>
    public class NetManager : MonoBehaviour
    {
        public static NetManager instance;

        void Awake()
        {
            if (instance == null)
            {
                DontDestroyOnLoad(gameObject);
                instance = this;
            }
            else if (instance != this)
            {
                Destroy(gameObject);
            }
        }
        /// <summary>
        /// Online means the server answered without an error.
        /// </summary>
        public IEnumerator isOnline(Action<bool> result)
        {
            WWW www = new WWW(GameData.instance.serverUrl);
            yield return www;
            result(www.error == null);
        }
        /// <summary>
        /// "opponent" loads opponentFBID's picture into opTexture and opponentImage, anything else
        /// the user's into uTexture and userImage. On error the images stay as they are.
        /// </summary>
        public IEnumerator LoadUserPicture(string who)
        {
            GameData data = GameData.instance;
            bool opponent = who == "opponent";
            WWW www = new WWW("https://graph.facebook.com/" + (opponent ? data.opponentFBID : data.userFBID) + "/picture?type=square&width=100&height=100");
            yield return www;

            if (www.error == null)
            {
                Texture2D image = opponent ? data.opTexture : data.uTexture;
                www.LoadImageIntoTexture(image);
                Sprite sprite = Sprite.Create(image, new Rect(0, 0, image.width, image.height), new Vector2(0.5f, 0.5f));
                if (opponent)
                {
                    data.opponentImage = sprite;
                }
                else
                {
                    data.userImage = sprite;
                }
            }
        }
        public void updateUserData()
        {
            GameData data = GameData.instance;
            Dictionary<string, object> user = new Dictionary<string, object>();
            user["ID"] = data.userID;
            user["Name"] = data.userName;
            user["FBID"] = data.userFBID;
            user["Chips"] = data.userChips;
            user["Ball"] = data.userBall;
            user["Pin"] = data.userPin;
            user["Score"] = data.userScore;
            new WWW(data.serverUrl + "updateUser", Encoding.UTF8.GetBytes(Json.Encode(user)), data.headers);
        }
    }
}
