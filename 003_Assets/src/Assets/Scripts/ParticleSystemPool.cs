/*
 * Keeps a fixed set of hidden copies of an effect prefab under Anchor and hands them out on
 * demand. Start creates the stack, so it must run before any SafeActivate call. Each activation
 * pops a controller and plays it, optionally recolouring its Systems. It then starts a coroutine
 * that waits in real time for the effect's length and then clears, stops, hides and pushes the
 * controller back. When the stack is empty the request is dropped with a warning instead of
 * growing the pool, and CheckPoolSize warns while any instance is still out.
 */
using UnityEngine;
using System.Collections;

namespace Assets.Scripts
{
    public class ParticleSystemPool : MonoBehaviour
    {
        public GameObject Effect;
        public GameObject Anchor;
        public int InstanceCount;

        ArrayStack<ParticleSystemController> pool;

        void Start()
        {
            pool = new ArrayStack<ParticleSystemController>();

            for (var i = 0; i < InstanceCount; ++i)
            {
                var newEffect = NGUITools.AddChild(Anchor, Effect);
                newEffect.transform.localRotation = Effect.transform.localRotation;
                newEffect.hideFlags = HideFlags.HideInHierarchy;
                newEffect.SetActive(false);

                pool.Push(newEffect.GetComponent<ParticleSystemController>());
            }
        }

        public void SafeActivate(Vector3 localPosition)
        {
            if (pool.Count <= 0)
            {
                Debug.LogWarning(name + ": pool.Count <= 0");
                return;
            }

            var controller = pool.Pop();
            controller.Activate(localPosition);

            StartCoroutine(DestroyToPool(controller));
        }

        public void SafeActivate(Vector3 localPosition, Color color)
        {
            if (pool.Count <= 0)
            {
                Debug.LogWarning(name + ": pool.Count <= 0");
                return;
            }

            var controller = pool.Pop();
            controller.Activate(localPosition);

            foreach (var system in controller.Systems)
            {
                system.startColor = color;
            }

            StartCoroutine(DestroyToPool(controller));
        }

        IEnumerator DestroyToPool(ParticleSystemController controller)
        {
            // Wait length: with a root ParticleSystem it is that system's duration divided by
            // playback speed, so duration 2 at speed 0.5 waits 4 seconds; without one it uses the
            // Duration field, which Reset sets to 0.
            var time = controller.particleSystem ? controller.particleSystem.duration / controller.PlaybackSpeed : controller.Duration;
            // Measured in unscaled real time, so the wait still ends while Time.timeScale is 0.
            var realTime = Time.realtimeSinceStartup + time;

            while (realTime > Time.realtimeSinceStartup)
            {
                yield return null;
            }

            if (controller.particleSystem)
            {
                controller.particleSystem.Clear(true);
                controller.particleSystem.Stop(true);
            }
            else
            {
                foreach (ParticleSystem system in controller.Systems)
                {
                    system.Clear();
                    system.Stop();
                }
            }

            controller.gameObject.SetActive(false);
            pool.Push(controller);
        }

        public void CheckPoolSize()
        {
            if (pool.Count != InstanceCount)
            {
                Debug.LogWarning(name + ": pool.Count != InstanceCount");
            }
        }
    }
}
