/*
 * Shows a game object for a set time and then hides it again, restarting and later stopping any
 * particle system on it. Begin attaches or reuses this component and resets its countdown; Update
 * counts down each frame and switches everything off at zero; End switches off at once.
 */
using UnityEngine;

namespace Assets.Scripts
{
    public class EnableForDuration : MonoBehaviour
    {
        private GameObject target;

        private float time;

        /// <summary>
        /// Update this instance.
        /// </summary>
        private void Update()
        {
            // Counts down in scaled frame time; a duration of 0 or less hides the object on the
            // first Update.
            time -= Time.deltaTime;
            if (time > 0f)
            {
                return;
            }

            if (gameObject.particleSystem)
            {
                gameObject.particleSystem.Stop(true);
                gameObject.particleSystem.Clear(true);
            }

            NGUITools.SetActive(target, false);
            // Disabling the component stops further Update calls until Begin enables it again.
            enabled = false;
        }

        /// <summary>
        /// Begin the specified duration on object.
        /// </summary>
        /// <param name="gameObject">GameObject.</param>
        /// <param name="duration">Duration.</param>
        public static void Begin(GameObject gameObject, float duration)
        {
            var enableForDuration = gameObject.GetComponent<EnableForDuration>();
            if (!enableForDuration)
            {
                enableForDuration = gameObject.AddComponent<EnableForDuration>();
            }

            // Calling Begin again on an active object restarts the countdown at the new duration
            // instead of adding to it.
            enableForDuration.target = gameObject;
            enableForDuration.time = duration;
            enableForDuration.enabled = true;

            NGUITools.SetActive(gameObject, true);

            if (gameObject.particleSystem)
            {
                gameObject.particleSystem.time = 0f;
                gameObject.particleSystem.Clear(true);
                gameObject.particleSystem.Play(true);
            }
        }

        public static void End(GameObject gameObject)
        {
            if (!gameObject)
            {
                return;
            }

            var enableForDuration = gameObject.GetComponent<EnableForDuration>();
            if (!enableForDuration)
            {
                return;
            }

            // Disabling the component cancels the pending countdown.
            enableForDuration.enabled = false;

            if (gameObject.particleSystem)
            {
                gameObject.particleSystem.Stop(true);
                gameObject.particleSystem.Clear(true);
            }

            NGUITools.SetActive(gameObject, false);
        }
    }
}
