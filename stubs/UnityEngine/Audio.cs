// Stand-in for UnityEngine.AudioClip and AudioSource (Unity engine): a clip is its name; an AudioSource's playing
// state is data, and starting or stopping it is reported ("music <clip>", "music stopped") through Host.Report.
namespace UnityEngine
{
    public class AudioClip : Object
    {
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;

        public bool loop;

        public bool playOnAwake = true;

        private AudioClip playing;

        public bool isPlaying => this.playing != null;

        public void Play()
        {
            if (this.clip == null)
            {
                return;
            }

            if (!this.isActiveAndEnabled)
            {
                Debug.LogWarning("Can not play a disabled audio source");
                return;
            }

            if (this.playing != this.clip)
            {
                this.playing = this.clip;
                Host.Report("music " + this.clip.name);
            }
        }

        public void Stop()
        {
            if (this.playing != null)
            {
                this.playing = null;
                Host.Report("music stopped");
            }
        }

        internal override void EngineAwake()
        {
            if (this.playOnAwake)
            {
                this.Play();
            }
        }
    }
}
