using UnityEngine;

namespace Assets.Scripts
{
    /// <summary>
    /// Resting gem: it can be pressed, and it falls when the cell below it is empty.
    /// </summary>
    public class GemIdleState : IGemState
    {
        public GemIdleState(GemController gem)
        {
            gem.collider2D.enabled = true;
        }

        public bool IsRespawn { get { return false; } }

        public bool IsBusy { get { return false; } }

        public void Update(float time, GemController gem)
        {
            var gridModel = gem.GridModel;
            if (!gridModel.GemFallLocked && gridModel.CanFallDown(gem.X, gem.Y))
            {
                gem.SetState(new GemFallState(gem));
            }
        }

        /// <summary>
        /// A press on a neighbour of the selected gem swaps the two, any other press picks the gem up.
        /// </summary>
        public void OnPressed(bool pressed, GemController gem)
        {
            if (!pressed)
            {
                return;
            }

            var gridModel = gem.GridModel;
            var dx = gridModel.SelectedX - gem.X;
            var dy = gridModel.SelectedY - gem.Y;
            if (gridModel.SelectedX != -1 && Mathf.Abs(dx) + Mathf.Abs(dy) == 1
                && !gridModel.GemSwapLocked && !gridModel.IsDestroyed(gem.X, gem.Y))
            {
                // the selected cell, as a drag of one cell towards it finds it
                var selected = gridModel.GetMoveTarget(gem.X, gem.Y, new Vector2(dx, -dy) * GridModel.CellSize);
                if (selected.CanMove)
                {
                    GemPressedState.BeginSwap(gem, selected, true);
                    return;
                }
            }

            gem.SetState(new GemPressedState(gem, dx == 0 && dy == 0));
        }

        public void OnDrag(GemController gem) { }
    }
}
