/*
 * Extension helpers over the cell and game type enums: one set tells gems from other cells and
 * gives each gem a display tint, the other gives hint settings per game type.
 */
using GameModel;
using UnityEngine;

namespace Assets.Scripts
{
    public static class CellTypeTools
    {
        /// <summary>
        /// True only for the seven listed gem types; every other CellType value falls to default
        /// and returns false.
        /// </summary>
        public static bool IsGem(this CellType cellType)
        {
            switch (cellType)
            {
                case CellType.Orange:
                case CellType.Red:
                case CellType.Blue:
                case CellType.Purple:
                case CellType.Gray:
                case CellType.Green:
                case CellType.Yellow:
                    return true;

                default:
                    return false;
            }
        }

        /// <summary>
        /// Returns an opaque tint per gem type, given as 0–255 Color32 and converted implicitly to
        /// a 0–1 Color; non-gem types get white.
        /// </summary>
        public static Color GetColor(this CellType cellType)
        {
            switch (cellType)
            {
                case CellType.Orange:
                    return new Color32(253, 164, 66, 255);
                case CellType.Red:
                    return new Color32(255, 131, 131, 255);
                case CellType.Blue:
                    return new Color32(145, 148, 255, 255);
                case CellType.Purple:
                    return new Color32(255, 53, 218, 255);
                case CellType.Gray:
                    return new Color32(240, 240, 240, 255);
                case CellType.Green:
                    return new Color32(44, 255, 114, 255);
                case CellType.Yellow:
                    return new Color32(255, 255, 59, 255);

                default:
                    return Color.white;
            }
        }

        /// <summary>
        /// Returns true for every game type; the argument is not read.
        /// </summary>
        public static bool HasHints(this GameType gameType)
        {
            return true;
        }

        public static float HintDelayTime(this GameType gameType)
        {
            // Blitz and Timed return 10; every other type falls through to 15.
            switch (gameType)
            {
                case GameType.Blitz:
                case GameType.Timed:
                    return 10f;
            }

            return 15f;
        }
    }
}
