/*
 * Handles a gem held under the finger. The constructor records the gem's world and local position
 * plus the touch's world point, and selects the cell. OnDrag moves the sprite along one axis by at
 * most one cell. On release, OnPressed either snaps the gem back to GemIdleState or starts a swap
 * with the neighbour the drag points at. BeginSwap is static and needs only the two gems and the
 * target cell.
 */
using UnityEngine;

namespace Assets.Scripts
{
    internal class GemPressedState : IGemState
    {
        private readonly Vector2 pressedGlobalPosition;
        private readonly Vector2 moveFromPosition;
        private readonly Vector2 savedWorldPosition;
        /// <summary>
        /// True when the gem was already the selected cell before this press. On a release that
        /// doesn't move, it decides whether the selection is cleared.
        /// </summary>
        private readonly bool wasSelected;
        private readonly Transform cachedTransform;

        public GemPressedState(GemController gem, bool wasSelected)
        {
            this.wasSelected = wasSelected;
            this.cachedTransform = gem.transform;
            this.pressedGlobalPosition = this.cachedTransform.position;
            this.moveFromPosition = this.cachedTransform.localPosition;
            this.savedWorldPosition = UICamera.currentCamera.ScreenToWorldPoint(UICamera.currentTouch.pos);
            gem.GridModel.Select(gem.X, gem.Y);
        }

        public bool IsRespawn { get { return false; } }

        public bool IsBusy { get { return false; } }

        public void Update(float time, GemController gem)
        {
        }

        public void OnPressed(bool pressed, GemController gem)
        {
            GridModel gridModel = gem.GridModel;
            // A press-down is ignored; only the release is acted on. Even the release is skipped
            // if the gem's cell is already destroyed.
            if (pressed || gridModel.IsDestroyed(gem.X, gem.Y))
                return;
            // The offset from the start position picks the neighbouring cell. The swap is refused
            // if that cell can't move or swaps are locked.
            CellDescriptor target = gridModel.GetMoveTarget(gem.X, gem.Y, (Vector2) this.cachedTransform.localPosition - this.moveFromPosition);
            if (!target.CanMove || gridModel.GemSwapLocked)
            {
                // Tapping a gem that was already selected deselects it. A first tap leaves the new
                // selection in place.
                if (this.wasSelected && gridModel.SelectedX == gem.X && gridModel.SelectedY == gem.Y)
                    gridModel.Unselect();
                this.cachedTransform.localPosition = this.moveFromPosition;
                gem.SetState(new GemIdleState(gem));
            }
            else
                BeginSwap(gem, target, true);
        }

        public static void BeginSwap(GemController gem, CellDescriptor cell, bool originalGem)
        {
            // Both swap states are built and linked before either is set, so each can read its
            // partner's progress. Exactly one of the pair gets the original flag.
            GemController gemController = cell.GemController;
            GemSwapState gemSwapState1 = new GemSwapState(gem, gemController, originalGem);
            GemSwapState gemSwapState2 = new GemSwapState(gemController, gem, !originalGem);
            gemSwapState1.PairState = gemSwapState2;
            gemSwapState2.PairState = gemSwapState1;
            gem.SetState(gemSwapState1);
            gemController.SetState(gemSwapState2);
            NGUITools.PlaySound(gem.GridModel.Sounds.MoveGemForward);
        }

        public void OnDrag(GemController gem)
        {
            Vector2 drag = (Vector2) UICamera.currentCamera.ScreenToWorldPoint(UICamera.currentTouch.pos) - this.savedWorldPosition;
            // Axis lock: the larger component wins and the other is zeroed. On a tie x is zeroed,
            // so the gem moves vertically.
            if (Mathf.Abs(drag.x) > Mathf.Abs(drag.y))
                drag.y = 0.0f;
            else
                drag.x = 0.0f;
            // The drag is applied in world space, then clamped in local space to within one
            // CellSize of the start and inside ±HalfBoard. A drag of 1.6 cells stops at exactly
            // one cell, and an edge gem can't leave the board.
            this.cachedTransform.position = this.pressedGlobalPosition + drag;
            Vector3 localPosition = this.cachedTransform.localPosition;
            localPosition.x = Mathf.Clamp(localPosition.x, Mathf.Max(this.moveFromPosition.x - GridModel.CellSize, -GridModel.HalfBoard), Mathf.Min(this.moveFromPosition.x + GridModel.CellSize, GridModel.HalfBoard));
            localPosition.y = Mathf.Clamp(localPosition.y, Mathf.Max(this.moveFromPosition.y - GridModel.CellSize, -GridModel.HalfBoard), Mathf.Min(this.moveFromPosition.y + GridModel.CellSize, GridModel.HalfBoard));
            this.cachedTransform.localPosition = localPosition;
        }
    }
}
