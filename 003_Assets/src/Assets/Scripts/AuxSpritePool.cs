/*
 * Pre-creates InstanceCount copies of a sprite under Anchor, hidden from the hierarchy and
 * inactive, and Show pops one to display it at a given position, scale and depth. CheckPoolSize
 * warns whenever the stack holds a different number than InstanceCount.
 */
using UnityEngine;

namespace Assets.Scripts
{
    public class AuxSpritePool : MonoBehaviour
    {
        public GameObject Anchor;
        public GameObject Sprite;
        public int InstanceCount;

        private readonly ArrayStack<SpritePair> pool = new ArrayStack<SpritePair>();

        /// <summary>
        /// Editor defaults applied when the component is added or reset: no references and 64
        /// instances.
        /// </summary>
        void Reset()
        {
            Sprite = null;
            Anchor = null;
            InstanceCount = 64;
        }

        void Start()
        {
            Debug.LogError("used?!");

            for (int i = 0; i < InstanceCount; i++)
            {
                GameObject go = NGUITools.AddChild(Anchor, Sprite);
                go.hideFlags = HideFlags.HideInHierarchy;
                pool.Push(new SpritePair(go));
                NGUITools.SetActive(go, false);
            }
        }

        public void Show(Vector3 position, Vector3 scale, int depth)
        {
            // An empty pool makes Show do nothing instead of throwing from Pop.
            if (pool.Count == 0)
            {
                return;
            }

            SpritePair pair = pool.Pop();
            UISprite sprite = pair.Sprite;
            sprite.depth = depth;
            NGUITools.SetActive(pair.Main, true);

            Transform t = sprite.transform;
            t.localPosition = position;
            t.localScale = scale;

            sprite.color = Color.white;
        }

        public void CheckPoolSize()
        {
            if (pool.Count != InstanceCount)
            {
                Debug.LogWarning(name + ": pool.Count != all.Length");
            }
        }

        /// <summary>
        /// Caches the UISprite next to its GameObject so Show does not look the component up each
        /// time.
        /// </summary>
        private struct SpritePair
        {
            public readonly GameObject Main;
            public readonly UISprite Sprite;

            public SpritePair(GameObject main)
            {
                Main = main;
                Sprite = main.GetComponent<UISprite>();
            }
        }
    }
}
