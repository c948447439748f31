/*
 * Translates between a gem colour and the special effect tied to it, in both directions. The seven
 * colours map one-to-one onto the seven effects from Blast9 to Prismatic. Effects with no colour
 * fall back to CellType.None, and a cell type with no listed effect falls back to Blast9.
 */
namespace GameModel
{
    public static class EffectTypeTools
    {
        /// <summary>
        /// Red, None and any unlisted value take the default branch and give Blast9.
        /// </summary>
        public static EffectType Get(CellType cellType)
        {
            switch (cellType)
            {
                case CellType.Orange:
                    return EffectType.FireLine;
                case CellType.Yellow:
                    return EffectType.CrossStars;
                case CellType.Gray:
                    return EffectType.Prismatic;
                case CellType.Blue:
                    return EffectType.Lightning;
                case CellType.Green:
                    return EffectType.GreenPuff;
                case CellType.Purple:
                    return EffectType.PurpleSplash;
                default:
                    return EffectType.Blast9;
            }
        }
        
        /// <summary>
        /// This reverses the colour map for the seven coloured effects; passing the result back
        /// through Get(CellType) gives the same effect again.
        /// </summary>
        public static CellType Get(EffectType effectType)
        {
            switch (effectType)
            {
                case EffectType.CrossStars:
                    return CellType.Yellow;
                case EffectType.FireLine:
                    return CellType.Orange;
                case EffectType.Prismatic:
                    return CellType.Gray;
                case EffectType.GreenPuff:
                    return CellType.Green;
                case EffectType.Lightning:
                    return CellType.Blue;
                case EffectType.PurpleSplash:
                    return CellType.Purple;
                case EffectType.Blast9:
                    return CellType.Red;
                // None, Random and HyperColor have no colour and give CellType.None.
                default:
                    return CellType.None;
            }
        }
    }
}
