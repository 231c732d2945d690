/*
 * Plays the game's music and sound effects through one persistent object that carries at least
 * four AudioSource components. Awake collects the sources and Start gives each a role by position:
 * ambient music, roll loop, in-game effects and menu effects. The order of the components
 * therefore matters, and the play methods depend on Start having run. PlayAmbient swaps the
 * looping music clip, InGameEffect and PlayMenuEffect fire one-shot clips chosen by enum, and
 * StopRolling ends the roll sound started by the fire-ball effect.
 */
using UnityEngine;

namespace BowlingStars3D
{
    public class AudioManager : MonoBehaviour
    {
        public static AudioManager instance;

        public AudioClip[] PinsSounds;
        public AudioClip FireBallEffect;
        public AudioClip KnockDowmEffect;
        public AudioClip ClickEffect;
        public AudioClip Dialog;
        public AudioClip CollectEffect;

        public AudioClip MenuMusic;
        public AudioClip GameMusic;
        public AudioClip WinMusic;
        public AudioClip LostEffect;
        public AudioSource[] Sources;

        AudioSource AmbientSource;
        AudioSource PlayerLoop;
        AudioSource EffectSource;
        AudioSource PitchedSource;

		//--------------------------------------
		//	Init
		//--------------------------------------	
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
            // Sources come back in component order. Start indexes 0 to 3, so an object with fewer
            // than four AudioSources fails there with an index error.
            Sources = GetComponents<AudioSource>();
        }
        void Start()
        {
            AmbientSource = Sources[0];         //Amb
            PlayerLoop = Sources[1];            //Roll
            EffectSource = Sources[2];          //Effect
            PitchedSource = Sources[3];         //Pitch Menu

        }
		//--------------------------------------
		//	PlayAmbient
		//--------------------------------------	
        public void PlayAmbient(AmbientMusic source)
        {
            // Defaults to MenuMusic, so any enum value without a case still plays menu music.
            AudioClip audio = MenuMusic;
            AmbientSource.loop = true;
            switch (source)
            {
                case AmbientMusic.MenuMusic:
                    audio = MenuMusic;                    
                    break;
                case AmbientMusic.GameAmbient:
                    audio = GameMusic;
                    break;
            }
            // Stopping before the clip swap makes the music restart from the beginning even when
            // the same clip is chosen again.
            AmbientSource.Stop();
            AmbientSource.clip = audio;
            AmbientSource.Play();
        }

		//--------------------------------------
		//	PlayInGameEffect
		//--------------------------------------	
        public void InGameEffect(InGameSounds effect, int pins = -1)
        {
            AudioClip audio = null;
            switch (effect)
            {
                case InGameSounds.FireBall:
                    audio = FireBallEffect;                    
                    // The roll sound starts 0.2 seconds after the fire-ball clip, on its own
                    // source, and keeps playing until StopRolling or the clip's end.
                    PlayerLoop.PlayDelayed(0.2f);         //Roll
                    break;
                case InGameSounds.Knockdown:
                    audio = KnockDowmEffect;
                    break;
                case InGameSounds.PinsDown:
                    // pins indexes PinsSounds directly, so PinsDown needs a value from 0 to
                    // PinsSounds.Length - 1; pins 3 plays PinsSounds[3], and the default of -1 is
                    // outside that range.
                    audio = PinsSounds[pins];
                    break;
                case InGameSounds.Lost:
                    audio = LostEffect;
                    break;
                case InGameSounds.Win:
                    audio = WinMusic;
                    break;
            }
            EffectSource.PlayOneShot(audio);
        }
		//--------------------------------------
		//	PlayMenuEffect
		//--------------------------------------	
        public void PlayMenuEffect(SoundEffects effect)
        {
            AudioClip audio = null;
            switch (effect)
            {
                case SoundEffects.Click:
                    audio = ClickEffect;
                    break;
                case SoundEffects.Collect:
                    audio = CollectEffect;
                    break;
                case SoundEffects.Dialog:
                    audio = Dialog;
                    break;
            }
            // Menu sounds use the fourth source, so its volume and settings apply only to menu
            // clicks, collects and dialogs.
            PitchedSource.PlayOneShot(audio);
        }

		//--------------------------------------
		//	StopRolling
		//--------------------------------------	
        public void StopRolling()
        {
            PlayerLoop.Stop();
        }
    }
}
