/*
 * Defines the gem colours, game modes and cell effects used across the model, with fixed numbers
 * that the protobuf contracts store.
 */
namespace GameModel
{
    public enum CellType
    {
        None = 0,
        Yellow = 1,
        Red = 2,
        Blue = 3,
        Purple = 4,
        Gray = 5,
        Green = 6,
        Orange = 7,
    }

    public enum GameType
    {
        None = 0x0,
        Classic = 0x1,
        AgainstPhone = 0x2,
        Endless = 0x3,
        Timed = 0x4,
        Blitz = 0x5,
        Lazy = 0x6,
        Puzzle = 0x7
    }

    public enum EffectType
    {
        None = 0,
        Blast9 = 1,
        FireLine = 2,
        CrossStars = 3,
        Lightning = 4,
        GreenPuff = 5,
        PurpleSplash = 6,
        Prismatic = 7,
        /// <summary>
        /// Random and HyperColor have no colour counterpart in EffectTypeTools.
        /// </summary>
        Random = 8,
        HyperColor = 100
    }
}
