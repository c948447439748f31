/*
 * Caches a label object's UILabel, TweenColor and transform once, at construction. main must carry
 * a UILabel, because Transform is read through it.
 */
using UnityEngine;

namespace Assets.Scripts
{
    public class LabelDescriptor
    {
        public readonly GameObject Main;
        public readonly UILabel Label;
        public readonly TweenColor TweenColor;
        public readonly Transform Transform;

        public LabelDescriptor(GameObject main)
        {
            Main = main;
            Label = main.GetComponent<UILabel>();
            TweenColor = main.GetComponent<TweenColor>();
            Transform = Label.transform;
        }
    }
}
