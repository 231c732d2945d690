/*
 * Fills one leaderboard row from its public fields on Start, falling back to "Player" plus the id
 * when no name is set. When a Facebook id is present, a coroutine fetches that user's square
 * profile picture and hands the resulting sprite back through a callback.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace BowlingStars3D {
public class TopUserController : MonoBehaviour {

    [Header("Item Elements")]
    public Text UserPosition;
    public Text UserName;
    public Text UserScore;
    public Image UserPicture;
    public Image MedalImage;
    public Sprite[] MedalImages;
    
    [Header("Item Variables")]	
    public int uPosition;
    public string uId;
    public string uName;
    public string uScore;
    public string uFbid;

    void Start() {
        UserPosition.text = uPosition.ToString();
        UserName.text = string.IsNullOrEmpty(uName) ? "Player" + uId : uName;
        UserScore.text = uScore;

        // Positions 1 to 3 map to the first three sprites and every other position uses the
        // fourth, so the array needs four entries.
        MedalImage.sprite = (uPosition == 1) ? MedalImages[0] : 
            (uPosition == 2) ? MedalImages[1] : 
            (uPosition == 3) ? MedalImages[2] : MedalImages[3];

        if (!string.IsNullOrEmpty(uFbid)) {
            StartCoroutine(LoadUserImage(uFbid, (sprite) => {
                UserPicture.sprite = sprite;
            }));
        }
    }

    IEnumerator LoadUserImage(string fbid, System.Action<Sprite> result) {
		WWW www = new WWW("https://graph.facebook.com/"+fbid+"/picture?type=square&width=100&height=100");
		yield return www;

		if (www.error == null) {
			// LoadImageIntoTexture resizes this 2x2 texture to the downloaded image.
			Texture2D image =  new Texture2D(2, 2, TextureFormat.DXT1, false);
			www.LoadImageIntoTexture(image);
			result(Sprite.Create(image, new Rect(0, 0, image.width, image.height), new Vector2(0.5f, 0.5f)));
		}
	}
}}
