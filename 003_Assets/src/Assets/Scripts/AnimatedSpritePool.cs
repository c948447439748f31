/*
 * Keeps a fixed set of inactive animated sprite instances under an anchor and plays them on
 * request without instantiating at run time. Initialize fills the stack over several frames and
 * then sets IsReady. SafeActivate pops an instance, places and plays it, and a coroutine pushes it
 * back once the clip's length has passed. Initialize must run before SafeActivate or
 * CheckPoolSize, which both read the stack it creates.
 */
using System.Collections;
using UnityEngine;

namespace Assets.Scripts
{
    public class AnimatedSpritePool : MonoBehaviour
    {
        public GameObject Sprite;
        public int InstanceCount;
        public bool IsReady { get; private set; }

        private ArrayStack<tk2dSpriteAnimator> pool;

        public IEnumerator Initialize(GameObject anchor)
        {
            pool = new ArrayStack<tk2dSpriteAnimator>(InstanceCount);

            for (int i = 0; i < InstanceCount; i++)
            {
                GameObject poolObject = (GameObject) Instantiate(Sprite);
                poolObject.SetActive(false);
                poolObject.transform.parent = anchor.transform;
                poolObject.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
                pool.Push(poolObject.GetComponent<tk2dSpriteAnimator>());
                // Yields after the 1st, 6th, 11th instance and so on, which spreads creation over
                // frames; 20 instances take four yields.
                if (0 == i%5)
                {
                    yield return null;
                }
            }
            IsReady = true;
        }

        public void CheckPoolSize()
        {
            if (pool.Count != InstanceCount)
            {
                Debug.LogWarning(name + ": pool.Count != InstanceCount");
            }
        }

        public void SafeActivate(Vector3 localPosition)
        {
            if (pool.Count <= 0)
            {
                Debug.LogWarning(name + ": pool.Count <= 0");
                return;
            }

            tk2dSpriteAnimator poolSprite = pool.Pop();
            poolSprite.gameObject.SetActive(true);
            poolSprite.transform.localPosition = localPosition;
            poolSprite.Play();

            StartCoroutine(DestroyToPool(poolSprite));
        }

        public void SafeActivate(Vector3 localPosition, Color color)
        {
            if (pool.Count <= 0)
            {
                Debug.LogWarning(name + ": pool.Count <= 0");
                return;
            }

            tk2dSpriteAnimator poolSprite = pool.Pop();
            // Works like the overload above, but first clears hideFlags and tints the sprite.
            poolSprite.gameObject.hideFlags = HideFlags.None;
            poolSprite.Sprite.color = color;
            poolSprite.gameObject.SetActive(true);
            poolSprite.transform.localPosition = localPosition;
            poolSprite.Play();

            StartCoroutine(DestroyToPool(poolSprite));
        }

        private IEnumerator DestroyToPool(tk2dSpriteAnimator animator)
        {
            tk2dSpriteAnimationClip currentClip = animator.CurrentClip;
            // Clip length is frames divided by fps, so 12 frames at 24 fps give 0.5 s. Real time
            // is used so that a changed Time.timeScale does not stretch the wait.
            float realTime = Time.realtimeSinceStartup + currentClip.frames.Length / currentClip.fps;
            while (realTime > Time.realtimeSinceStartup)
            {
                yield return null;
            }

            animator.Stop();
            animator.gameObject.SetActive(false);
            pool.Push(animator);
        }
    }
}
