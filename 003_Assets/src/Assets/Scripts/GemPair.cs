using UnityEngine;

namespace Assets.Scripts
{
    /// <summary>
    /// Para: obiekt gry i kontroler klejnotu
    /// </summary>
    public struct GemPair
    {
        /// <summary>
        /// Fields are set only by the constructor; default(GemPair) leaves both null.
        /// </summary>
        public readonly GameObject Object;
        public readonly GemController Controller;

        public GemPair(GameObject o, GemController controller)
        {
            Object = o;
            Controller = controller;
        }
    }
}
