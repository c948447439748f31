/*
 * Moves two paired gems into each other's cells and decides the outcome once both have arrived.
 * Each constructor blocks its gem's cell, clears the selection and disables the collider, and the
 * two states reach each other through PairState. The state whose gem arrives second resolves the
 * swap for both. It reverses the swap if swaps are locked or no match forms; otherwise it keeps
 * it, or lets CheckHyperColorEffect take over, and sets both gems idle.
 */
using UnityEngine;

namespace Assets.Scripts
{
    internal class GemSwapState : IGemState
    {
        private readonly GemController pair;
        private readonly Vector2 moveToLocation;
        private readonly Vector2 moveToDirection;
        private readonly bool isOriginal;
        private bool movementComplete;

        public GemSwapState(GemController original, GemController pair, bool isOriginal)
        {
            this.pair = pair;
            this.isOriginal = isOriginal;
            this.IsBusy = true;
            this.moveToLocation = GridModel.GetPosition(pair.X, pair.Y);
            this.moveToDirection = (this.moveToLocation - (Vector2) original.transform.localPosition).normalized;
            original.GridModel.BlockGem(original.X, original.Y, true);
            original.GridModel.Unselect();
            original.collider2D.enabled = false;
        }

        public GemSwapState PairState { get; set; }

        public bool IsRespawn { get { return false; } }

        public bool IsBusy { get; private set; }

        public void Update(float time, GemController gem)
        {
            // movementComplete stops further movement and keeps a finished gem from resolving
            // twice.
            if (this.movementComplete || !gem.MovementUpdate(time, this.moveToLocation, this.moveToDirection, GemController.MoveVelocity))
                return;
            this.movementComplete = true;
            // The first gem to arrive only waits, and its partner's later Update does the
            // resolution. If both arrive on one frame, the second Update of that frame does it.
            if (!this.PairState.movementComplete)
                return;
            // gem1 is always the gem the swap started from, whichever state resolves. That is why
            // it gets the return sound.
            GemController gem1 = this.isOriginal ? gem : this.pair;
            GemController gem2 = this.isOriginal ? this.pair : gem;
            this.IsBusy = false;
            this.PairState.IsBusy = false;
            GridModel gridModel = gem1.GridModel;
            if (gridModel.GemSwapLocked)
            {
                gem1.SetState(new GemSwapReturnState(gem1, true));
                gem2.SetState(new GemSwapReturnState(gem2, false));
            }
            else
            {
                // When CheckHyperColorEffect returns true, the model swap and match checks are
                // skipped and both gems go straight to idle.
                if (!gridModel.CheckHyperColorEffect(gem1, gem2))
                {
                    gridModel.SwapGems(gem1, gem2, true);
                    // Each gem that forms a match adds one to SwapsAchievement, so one swap can
                    // count twice.
                    bool gem1Matches = gridModel.CheckNeighbors(gem1.X, gem1.Y, gem1.CellType, true, false);
                    bool gem2Matches = gridModel.CheckNeighbors(gem2.X, gem2.Y, gem2.CellType, true, false);
                    if (gem1Matches)
                        ++SerializationHelper.PlayerModel.SwapsAchievement;
                    if (gem2Matches)
                        ++SerializationHelper.PlayerModel.SwapsAchievement;
                    if (!gem1Matches && !gem2Matches)
                    {
                        // With no match, the model swap is undone before the gems animate back.
                        // Their cells stay blocked until GemSwapReturnState arrives.
                        gridModel.SwapGems(gem1, gem2, false);
                        gem1.SetState(new GemSwapReturnState(gem1, true));
                        gem2.SetState(new GemSwapReturnState(gem2, false));
                        return;
                    }
                }
                gridModel.BlockGem(gem1.X, gem1.Y, false);
                gem1.SetState(new GemIdleState(gem1));
                gridModel.BlockGem(gem2.X, gem2.Y, false);
                gem2.SetState(new GemIdleState(gem2));
            }
        }

        public void OnPressed(bool pressed, GemController gem) { }

        public void OnDrag(GemController gem) { }
    }
}
