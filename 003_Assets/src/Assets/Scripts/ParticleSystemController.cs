/*
 * Restarts a pooled particle effect at a given local position. Activate moves and enables the
 * object, rewinds each system to time zero and applies PlaybackSpeed. It then plays the object's
 * own ParticleSystem together with its children, or, when there is none, plays each entry of
 * Systems separately.
 */
using UnityEngine;

namespace Assets.Scripts
{
    public class ParticleSystemController : MonoBehaviour
    {
        public float PlaybackSpeed;
        public float Duration;
        public ParticleSystem[] Systems;

        /// <summary>
        /// Unity editor callback that supplies defaults: normal speed, zero fallback duration and
        /// an empty system list.
        /// </summary>
        void Reset()
        {
            PlaybackSpeed = 1;
            Duration = 0;
            Systems = new ParticleSystem[0];
        }

        public void Activate(Vector3 localPosition)
        {
            transform.localPosition = localPosition;
            gameObject.SetActive(true);

            if (particleSystem)
            {
                particleSystem.time = 0;
                particleSystem.playbackSpeed = PlaybackSpeed;

                foreach (ParticleSystem system in Systems)
                {
                    system.time = 0;
                    system.playbackSpeed = PlaybackSpeed;
                }

                // Passing true plays child systems as well, so in this branch Systems entries are
                // only rewound and re-speeded.
                particleSystem.Play(true);
            }
            else
            {
                foreach (ParticleSystem system in Systems)
                {
                    system.time = 0;
                    system.playbackSpeed = PlaybackSpeed;
                    system.Play(true);
                }
            }
        }
    }
}
