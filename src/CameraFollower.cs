/*
 * Each physics step, moves the camera toward the player's z while pinning x and y near zero, and
 * lowers it step by step as the player nears maxZ. When it is not the local player's turn it
 * shifts slightly and turns the view. The turn flag is read from the GameController instance
 * captured in Start.
 */
using UnityEngine;

namespace BowlingStars3D
{
    public class CameraFollower : MonoBehaviour
    {
        public Transform player;
        GameController GameController;
        public float maxZ = 18f;
        public float lerpTime = 8f;

        void Start()
        {
            GameController = GameController.instance;
        }

        void FixedUpdate()
        {
            FollowPlayer();
        }

        void FollowPlayer()
        {            
            Vector3 newPos = player.position;

            newPos.y = 0f;

            newPos.x = 0f;

            // On the opponent's turn the camera moves 0.05 along x and turns to 350 degrees; on
            // the local turn it faces straight ahead.
            if (!GameController.myTurn)
            {
                newPos.x = 0.05f;
                transform.eulerAngles = new Vector3(0f, 350f, 0f);
            }
            else
            {
                transform.eulerAngles = new Vector3(0f, 0f, 0f);
            }
            // With maxZ 18, z = 16.8 passes the 15, 15.5, 16 and 16.5 thresholds, giving y = -0.2.
            // z = 20 is clamped to 18, which passes all five thresholds: y = -0.2 - 0.25 = -0.45.
            if (newPos.z > maxZ)
            {
                newPos.z = maxZ;
                newPos.y -= 0.2f;
            }

            if (newPos.z > maxZ - 3f)
            {
                newPos.y -= 0.05f;
            }

            if (newPos.z > maxZ - 2.5f)
            {
                newPos.y -= 0.05f;
            }

            if (newPos.z > maxZ - 2f)
            {
                newPos.y -= 0.05f;
            }

            if (newPos.z > maxZ - 1.5f)
            {
                newPos.y -= 0.05f;
            }

            if (newPos.z > maxZ - 1f)
            {
                newPos.y -= 0.05f;
            }

            // Covers smoothDeltaTime * lerpTime of the remaining distance per step; for example
            // 0.02 * 8 = 0.16 of the gap.
            transform.position = Vector3.Lerp(transform.position, newPos, Time.smoothDeltaTime * lerpTime);
        }
    }
}
