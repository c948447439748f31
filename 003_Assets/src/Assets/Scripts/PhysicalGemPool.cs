/*
 * Spawns falling gems from a fixed pool at a steady rate while enabled. Start builds InstanceCount
 * gems on the "Physical Gems" layer, records each in completePool and pushes it onto freePool;
 * gems push themselves back through Return. FixedUpdate counts emissionTime down in physics steps
 * and, when it runs out, resets it and drops a random sprite at a random x near the top, skipping
 * the spawn if none is free. Disable deactivates every gem and hides PhysicalObjects; Enable shows
 * them again and restarts the timer.
 */
using UnityEngine;

namespace Assets.Scripts
{
    public class PhysicalGemPool : MonoBehaviour
    {
        struct PoolPair
        {
            public readonly GameObject GameObject;
            public readonly PhysicalGemController Controller;

            public PoolPair(GameObject gameObject, PhysicalGemController controller)
            {
                GameObject = gameObject;
                Controller = controller;
            }
        }

        int physicalLayer;

        public string[] Sprites;

        public GameObject GemController;
        public int InstanceCount;
        public GameObject Root;
        public float EmissionRate;

        public GameObject[] PhysicalObjects;

        ArrayStack<PoolPair> freePool;
        /// <summary>
        /// Holds every instance, free or in flight, so Disable can reach gems that are currently
        /// falling.
        /// </summary>
        PoolPair[] completePool;

        float emissionTime;
        bool isActive;

        void Start()
        {
            physicalLayer = LayerMask.NameToLayer("Physical Gems");
            isActive = true;

            freePool = new ArrayStack<PoolPair>();
            completePool = new PoolPair[InstanceCount];

            for (var i = 0; i < InstanceCount; ++i)
            {
                var o = NGUITools.AddChild(Root, GemController);
                NGUITools.SetActive(o, false);

                var p = new PoolPair(o, o.GetComponent<PhysicalGemController>());

                p.GameObject.hideFlags = HideFlags.HideInHierarchy;
                p.GameObject.layer = physicalLayer;
                p.Controller.Pool = this;

                completePool[i] = p;
                freePool.Push(p);
            }
        }

        void FixedUpdate()
        {
            if (!isActive)
                return;

            if (emissionTime > 0)
            {
                emissionTime -= Time.fixedDeltaTime;
                return;
            }

            // With EmissionRate 4 the timer becomes 0.25 s, so roughly one gem is released per
            // quarter second; the timer is reset even when the pool is empty, keeping that rhythm.
            emissionTime = 1 / EmissionRate;

            if (freePool.Count <= 0)
                return;

            freePool.Pop().Controller.Activate(Sprites[Random.Range(0, Sprites.Length)], new Vector3(Random.Range(-250, 250), 1200, -1));
        }

        public void Return(GameObject gameObject, PhysicalGemController gemController)
        {
            freePool.Push(new PoolPair(gameObject, gemController));
        }

        public void Enable()
        {
            if (isActive)
                return;

            isActive = true;
            emissionTime = 1 / EmissionRate;

            foreach (var physicalObject in PhysicalObjects)
            {
                physicalObject.SetActive(true);
            }
        }

        public void Disable()
        {
            if (!isActive)
                return;

            foreach (var p in completePool)
            {
                p.Controller.Deactivate();
            }

            foreach (var physicalObject in PhysicalObjects)
            {
                physicalObject.SetActive(false);
            }

            isActive = false;
        }
    }
}
