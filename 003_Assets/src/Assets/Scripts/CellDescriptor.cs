/*
 * Holds what the board knows about one cell: its type, scene object, gem controller, flags and
 * effect. CanMove allows a move only for an idle gem marked neither for destruction nor blocked.
 */
using GameModel;
using UnityEngine;

namespace Assets.Scripts
{
    public struct CellDescriptor
    {
        public CellType CellType;
        public GameObject CellObject;
        public Transform CellTransform;
        public GemController GemController;
        public CellFlags Flags;
        public EffectType EffectType;

        public bool CanMove
        {
            get
            {
                // Because && short-circuits, GemController is read only for gem cells.
                return CellTypeTools.IsGem(CellType) && !GemController.IsBusy
                    && 0 == (Flags & CellFlags.Destroy) && 0 == (Flags & CellFlags.Blocked);
            }
        }
    }
}
