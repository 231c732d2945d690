/*
 * Enumerations naming menu and game music, in-game sound events and interface sound effects.
 */
using UnityEngine;

namespace BowlingStars3D
{
    public enum AmbientMusic { MenuMusic = 0, GameAmbient = 1 }

    public enum InGameSounds { Knockdown = 0, FireBall = 1, PinsDown = 2, Lost = 3, Win = 4 }

    public enum SoundEffects { Click = 0, Dialog = 1, Collect = 2 }
}
