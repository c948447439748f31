/*
 * Value type describing one combo: orientation, level and trophy flag are fixed at construction,
 * while Position stays mutable.
 */
using UnityEngine;

namespace Assets.Scripts
{
    public struct ComboDescriptor
    {
        public readonly bool IsHorizontal;

        public readonly int ComboLevel;

        public readonly bool GenerateTrophy;

        public Vector3 Position;

        public ComboDescriptor(bool isHorizontal, int comboLevel, bool generateTrophy)
        {
            IsHorizontal = isHorizontal;
            ComboLevel = comboLevel;
            GenerateTrophy = generateTrophy;
            // Position starts at zero; callers assign it after construction.
            Position = Vector3.zero;
        }
    }
}
