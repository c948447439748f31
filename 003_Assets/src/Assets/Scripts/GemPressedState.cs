using UnityEngine;

namespace Assets.Scripts
{
    internal class GemPressedState : IGemState
    {
        private readonly Vector2 pressedGlobalPosition;
        private readonly Vector2 moveFromPosition;
        private readonly Vector2 savedWorldPosition;
        private readonly bool wasSelected;
        private readonly Transform cachedTransform;

        public GemPressedState(GemController gem, bool wasSelected)
        {
            this.wasSelected = wasSelected;
            this.cachedTransform = gem.transform;
            this.pressedGlobalPosition = this.cachedTransform.position;
            this.moveFromPosition = this.cachedTransform.localPosition;
            this.savedWorldPosition = (Vector2) UICamera.currentCamera.ScreenToWorldPoint((Vector3) UICamera.currentTouch.pos);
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
            if (pressed || gridModel.IsDestroyed(gem.X, gem.Y))
                return;
            CellDescriptor target = gridModel.GetMoveTarget(gem.X, gem.Y, (Vector2) this.cachedTransform.localPosition - this.moveFromPosition);
            if (!target.CanMove || gridModel.GemSwapLocked)
            {
                if (this.wasSelected && gridModel.SelectedX == gem.X && gridModel.SelectedY == gem.Y)
                    gridModel.Unselect();
                this.cachedTransform.localPosition = (Vector3) this.moveFromPosition;
                gem.SetState(new GemIdleState(gem));
            }
            else
                BeginSwap(gem, target, true);
        }

        public static void BeginSwap(GemController gem, CellDescriptor cell, bool originalGem)
        {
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
            Vector2 vector2 = (Vector2) UICamera.currentCamera.ScreenToWorldPoint((Vector3) UICamera.currentTouch.pos) - this.savedWorldPosition;
            if (Mathf.Abs(vector2.x) > Mathf.Abs(vector2.y))
                vector2.y = 0.0f;
            else
                vector2.x = 0.0f;
            this.cachedTransform.position = (Vector3) (this.pressedGlobalPosition + vector2);
            Vector3 localPosition = this.cachedTransform.localPosition;
            localPosition.x = Mathf.Clamp(localPosition.x, Mathf.Max(this.moveFromPosition.x - 80f, -280f), Mathf.Min(this.moveFromPosition.x + 80f, 280f));
            localPosition.y = Mathf.Clamp(localPosition.y, Mathf.Max(this.moveFromPosition.y - 80f, -280f), Mathf.Min(this.moveFromPosition.y + 80f, 280f));
            this.cachedTransform.localPosition = localPosition;
        }
    }
}
