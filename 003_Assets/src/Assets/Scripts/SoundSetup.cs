using UnityEngine;

namespace Assets.Scripts
{
    /// <summary>
    /// The game's sounds, and the sound and music options put into effect: sound off silences every
    /// NGUITools.PlaySound, music off stops the looping music (the AudioSource on this object).
    /// </summary>
    public class SoundSetup : MonoBehaviour
    {
        #region Constants and Fields

        public AudioClip LoseSound;

        public AudioClip SlideIn;

        public AudioClip Tick;

        public AudioClip Tack;

        public AudioClip LevelUp;

        public AudioClip FirstWipe;

        public AudioClip SecondWipe;

        public AudioClip ThirdWipe;

        public AudioClip GemFall;

        public AudioClip MoveGemForward;

        public AudioClip MoveGemBack;

        /// <summary>
        /// Pause between two tick-tack sounds in the last seconds of a timed game.
        /// </summary>
        public float TickTackTime = 0.5f;

        private AudioSource music;

        private bool applied;

        private bool soundOn;

        private bool musicOn;

        #endregion

        #region Methods

        private void Awake()
        {
            this.music = this.GetComponent<AudioSource>();

            // the music starts here, and only when it is on
            this.music.playOnAwake = false;
            this.music.loop = true;

            this.ApplyOptions();
        }

        private void Update()
        {
            this.ApplyOptions();
        }

        /// <summary>
        /// Puts the saved options into effect when they differ from the ones in effect.
        /// </summary>
        private void ApplyOptions()
        {
            var playerModel = SerializationHelper.PlayerModel;
            if (this.applied && this.soundOn == playerModel.SoundOn && this.musicOn == playerModel.MusicOn)
            {
                return;
            }

            this.applied = true;
            this.soundOn = playerModel.SoundOn;
            this.musicOn = playerModel.MusicOn;

            NGUITools.soundVolume = this.soundOn ? 1f : 0f;

            if (this.musicOn)
            {
                if (!this.music.isPlaying)
                {
                    this.music.Play();
                }
            }
            else if (this.music.isPlaying)
            {
                this.music.Stop();
            }
        }

        #endregion
    }
}
