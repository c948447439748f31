using System.Collections.Generic;
using UnityEngine;

namespace Assets.Scripts
{
    /// <summary>
    /// Pool of the labels that show the bonus time of gems in timed games.
    /// </summary>
    public class TimeLabelPool : MonoBehaviour
    {
        #region Constants and Fields

        /// <summary>
        /// Duration of the effect played when a gem's bonus time is collected.
        /// </summary>
        private const float EffectDuration = 0.5f;

        /// <summary>
        /// Scale of a label at the end of the collect effect, relative to its scale.
        /// </summary>
        private const float EffectScale = 2f;

        /// <summary>
        /// Parent of the labels.
        /// </summary>
        public GameObject Anchor;

        /// <summary>
        /// Label prefab (a UILabel with a TweenColor).
        /// </summary>
        public GameObject Label;

        /// <summary>
        /// Labels made at start.
        /// </summary>
        public int InstanceCount = 64;

        private readonly ArrayStack<LabelDescriptor> pool = new ArrayStack<LabelDescriptor>();

        /// <summary>
        /// Labels playing the collect effect, with the real time at which they go back to the pool.
        /// </summary>
        private readonly List<KeyValuePair<LabelDescriptor, float>> returning = new List<KeyValuePair<LabelDescriptor, float>>();

        #endregion

        #region Public Methods

        /// <summary>
        /// Takes a label from the pool and sets it up.
        /// </summary>
        /// <param name="position">Local position under the anchor.</param>
        /// <param name="scale">Local scale.</param>
        /// <param name="depth">Widget depth.</param>
        /// <param name="color">Text color.</param>
        /// <param name="effectColor">Outline or shadow color.</param>
        /// <returns>The shown label.</returns>
        public LabelDescriptor Get(Vector3 position, Vector3 scale, int depth, Color color, Color effectColor)
        {
            var descriptor = this.pool.Pop();
            this.StopTweens(descriptor);
            NGUITools.SetActive(descriptor.Main, true);

            descriptor.Transform.localPosition = position;
            descriptor.Transform.localScale = scale;
            descriptor.Label.depth = depth;
            descriptor.Label.color = color;
            descriptor.Label.effectColor = effectColor;

            return descriptor;
        }

        /// <summary>
        /// Hides a label and puts it back into the pool at once.
        /// </summary>
        /// <param name="descriptor">The label; null does nothing.</param>
        public void Return(LabelDescriptor descriptor)
        {
            if (descriptor == null)
            {
                return;
            }

            this.StopTweens(descriptor);
            NGUITools.SetActive(descriptor.Main, false);
            this.pool.Push(descriptor);
        }

        /// <summary>
        /// Lets a label grow and fade out, then puts it back into the pool.
        /// </summary>
        /// <param name="descriptor">The label; null does nothing.</param>
        public void ReturnWithEffect(LabelDescriptor descriptor)
        {
            if (descriptor == null)
            {
                return;
            }

            var transparent = descriptor.Label.color;
            transparent.a = 0f;

            TweenScale.Begin(descriptor.Main, EffectDuration, descriptor.Transform.localScale * EffectScale);
            TweenColor.Begin(descriptor.Main, EffectDuration, transparent);

            this.returning.Add(new KeyValuePair<LabelDescriptor, float>(descriptor, Time.realtimeSinceStartup + EffectDuration));
        }

        /// <summary>
        /// Warns when labels were not given back.
        /// </summary>
        public void CheckPoolSize()
        {
            if (this.pool.Count + this.returning.Count != this.InstanceCount)
            {
                Debug.LogWarning(this.name + ": pool.Count != InstanceCount");
            }
        }

        #endregion

        #region Methods

        private void Awake()
        {
            for (var i = 0; i < this.InstanceCount; ++i)
            {
                var label = NGUITools.AddChild(this.Anchor, this.Label);
                label.hideFlags = HideFlags.HideInHierarchy;
                NGUITools.SetActive(label, false);
                this.pool.Push(new LabelDescriptor(label));
            }
        }

        private void Update()
        {
            var now = Time.realtimeSinceStartup;
            for (var i = this.returning.Count - 1; i >= 0; --i)
            {
                if (this.returning[i].Value > now)
                {
                    continue;
                }

                var descriptor = this.returning[i].Key;
                this.returning.RemoveAt(i);
                this.Return(descriptor);
            }
        }

        private void StopTweens(LabelDescriptor descriptor)
        {
            var tweenScale = descriptor.Main.GetComponent<TweenScale>();
            if (tweenScale != null)
            {
                tweenScale.enabled = false;
            }

            descriptor.TweenColor.enabled = false;
        }

        #endregion
    }
}
