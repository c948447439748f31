using System;

namespace Assets.Scripts
{
    /// <summary>
    /// Matching state of a grid cell.
    /// </summary>
    [Flags]
    public enum CellFlags
    {
        None = 0,

        /// <summary>
        /// The gem is to be destroyed by the matching controller.
        /// </summary>
        Destroy = 1,

        /// <summary>
        /// The gem takes part in a swap and must not be matched or moved.
        /// </summary>
        Blocked = 2,

        /// <summary>
        /// The gem is hit by an effect; it is destroyed with the next wave.
        /// </summary>
        MarkedByEffect = 4
    }
}
