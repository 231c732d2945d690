/*
 * Holds the ball and the turn flag. A shot sets the ball's velocity, and a received x moves it
 * sideways while keeping y and z.
 */
using UnityEngine;

namespace BowlingStars3D
{
    public class GameController : MonoBehaviour
    {
        public static GameController instance;

        public bool myTurn = true;
        public Rigidbody Ball;
        // Speed of a shot that took one second; a shorter shot is faster.
        public float ShootPower = 10f;

        void Awake()
        {
            instance = this;
        }
        public void PlayerShoot(Vector3 direction, float shootTime)
        {
            AudioManager.instance.InGameEffect(InGameSounds.FireBall);
            // With power 10, a direction of (0,0,1) and a 0.5-second shot, the velocity is
            // (0,0,20).
            Ball.velocity = direction * (ShootPower / shootTime);
        }
        public void ReceivedPosition(float x)
        {
            Vector3 position = Ball.transform.position;
            position.x = x;
            Ball.transform.position = position;
        }
    }
}
