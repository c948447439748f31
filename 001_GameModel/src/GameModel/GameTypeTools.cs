/*
 * Lists the game modes and classifies them. IsTimed can be called as an extension method on a
 * GameType, while IsLevelBased must be called statically.
 */
namespace GameModel
{
    public static class GameTypeTools
    {
        /// <summary>
        /// Every mode except None; PlayerModel creates one score table for each entry.
        /// </summary>
        public static readonly GameType[] All = new GameType[]
            {
                GameType.Classic,
                GameType.AgainstPhone,
                GameType.Endless,
                GameType.Timed,
                GameType.Blitz,
                GameType.Lazy,
                GameType.Puzzle
            };

        /// <summary>
        /// A subset of All in its own order, not in enum order.
        /// </summary>
        public static readonly GameType[] Implemented = new GameType[]
            {
                GameType.Lazy,
                GameType.Classic,
                GameType.Timed,
                GameType.Blitz
            };


        /// <summary>
        /// Only Timed and Blitz count as timed.
        /// </summary>
        public static bool IsTimed(this GameType gameType)
        {
            switch (gameType)
            {
                case GameType.Timed:
                case GameType.Blitz:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Only Classic and Blitz count as level based, so Blitz is both timed and level based.
        /// </summary>
        public static bool IsLevelBased(GameType gameType)
        {
            switch (gameType)
            {
                case GameType.Classic:
                case GameType.Blitz:
                    return true;
                default:
                    return false;
            }
        }

        
    }
}
