/*
 * Moves a gem down the grid one cell at a time after a short pause, then hands it back to
 * GemIdleState. The constructor does the first SwapGem into the cell at Y + 1, marks the grid
 * busy, clears the hint and disables the collider. Update waits out fallDelay and steers toward
 * the current target. On each arrival it asks CanFallDown whether to chain another step without
 * leaving the state.
 */
using UnityEngine;

namespace Assets.Scripts
{
    internal class GemFallState : IGemState
    {
        private Vector2 moveToLocation;
        private Vector2 moveToDirection;
        private float fallDelay;
        private float postFallDelay;

        public GemFallState(GemController gem)
        {
            this.fallDelay = GemController.FallPauseDuration;
            this.postFallDelay = GemController.PostFallPauseDuration;
            gem.GridModel.SwapGem(gem, gem.X, gem.Y + 1);
            // The target is read only after SwapGem, so it follows the coordinates the swap leaves
            // on the gem.
            this.moveToLocation = GridModel.GetPosition(gem.X, gem.Y);
            this.moveToDirection = (this.moveToLocation - (Vector2) gem.transform.localPosition).normalized;
            ++gem.GridModel.WorldVersion;
            gem.GridModel.OnGemBusy();
            gem.Hint.Clear(true);
            gem.Hint.Stop(true);
            gem.collider2D.enabled = false;
        }

        public bool IsRespawn { get { return false; } }

        public bool IsBusy { get { return true; } }

        public void Update(float time, GemController gem)
        {
            if (this.fallDelay > 0f)
            {
                this.fallDelay -= time;
            }
            else
            {
                // Nothing below runs until MovementUpdate reports true for the current target.
                // Until then each frame only moves the gem.
                if (!gem.MovementUpdate(time, this.moveToLocation, this.moveToDirection, GemController.FallVelocity))
                    return;
                if (gem.GridModel.CanFallDown(gem.X, gem.Y))
                {
                    gem.GridModel.SwapGem(gem, gem.X, gem.Y + 1);
                    this.moveToLocation = GridModel.GetPosition(gem.X, gem.Y);
                    this.moveToDirection = (this.moveToLocation - (Vector2) gem.transform.localPosition).normalized;
                }
                else if (this.postFallDelay > 0f)
                {
                    this.postFallDelay -= time;
                }
                else
                {
                    // Balances the OnGemBusy call made in the constructor.
                    gem.GridModel.OnGemReady();
                    gem.SetState(new GemIdleState(gem));
                    // The landing sound plays only when the gem's row and its column toward the
                    // bottom both report ready. Otherwise the gem lands silently.
                    if (!gem.GridModel.IsRowReady(gem.Y) || !gem.GridModel.IsColReadyBottom(gem.X))
                        return;
                    NGUITools.PlaySound(gem.GridModel.Sounds.GemFall, 1f, 0.75f);
                }
            }
        }

        public void OnPressed(bool pressed, GemController gem) { }

        public void OnDrag(GemController gem) { }
    }
}
