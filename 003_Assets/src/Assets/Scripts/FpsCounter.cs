/*
 * Shows a frames-per-second reading on a label, measured over fixed intervals by a coroutine
 * started in Start.
 */
using System.Collections;
using UnityEngine;

namespace Assets.Scripts
{
    public class FpsCounter : MonoBehaviour
    {
        public float Frequency;

        public UILabel Label;

        private YieldInstruction waitInstruction;

        private int fps;

        private void Reset()
        {
            Frequency = 1f;
            Label = null;
        }

        private void Start()
        {
            // The wait is cached once, so later Frequency changes have no effect; WaitForSeconds
            // uses scaled time.
            waitInstruction = new WaitForSeconds(Frequency);
            StartCoroutine(CalculateFps());
        }

        private void UpdateLabel()
        {
            Label.text = "FPS: " + fps;
        }

        private IEnumerator CalculateFps()
        {
            while (enabled)
            {
                int frames = Time.frameCount;
                float time = Time.realtimeSinceStartup;

                yield return waitInstruction;

                float timeDelta = Time.realtimeSinceStartup - time;
                int frameDelta = Time.frameCount - frames;
                // Frames counted over real elapsed time, e.g. 55 frames in 1.02 seconds gives
                // 53.9, rounded to 54.
                fps = Mathf.RoundToInt(frameDelta / timeDelta);
                UpdateLabel();
            }
        }
    }
}
