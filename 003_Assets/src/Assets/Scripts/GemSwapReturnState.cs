/*
 * Sends a gem back to the position of its current grid cell after a swap is refused. It waits
 * SwapPauseDuration, moves at MoveVelocity, and on arrival unblocks the cell and switches to
 * GemIdleState. GemSwapState creates one per gem, with playSound true only for the original gem.
 */
using UnityEngine;

namespace Assets.Scripts
{
    internal class GemSwapReturnState : IGemState
    {
        private readonly bool playSound;
        private readonly Vector2 moveToLocation;
        private readonly Vector2 moveToDirection;
        private float pauseTime;

        public GemSwapReturnState(GemController original, bool playSound)
        {
            this.playSound = playSound;
            this.moveToLocation = GridModel.GetPosition(original.X, original.Y);
            this.moveToDirection = (this.moveToLocation - (Vector2) original.transform.localPosition).normalized;
            this.pauseTime = GemController.SwapPauseDuration;
        }

        public bool IsRespawn { get { return false; } }

        public bool IsBusy { get { return true; } }

        public void Update(float time, GemController gem)
        {
            if (this.pauseTime > 0f)
            {
                this.pauseTime -= time;
                // The sound plays on the frame the pause runs out. A pair returning together plays
                // it once, from the gem given playSound true.
                if (this.pauseTime <= 0f && this.playSound)
                    NGUITools.PlaySound(gem.GridModel.Sounds.MoveGemBack);
            }
            else
            {
                if (!gem.MovementUpdate(time, this.moveToLocation, this.moveToDirection, GemController.MoveVelocity))
                    return;
                // Lifts the block that GemSwapState set when the swap began.
                gem.GridModel.BlockGem(gem.X, gem.Y, false);
                gem.SetState(new GemIdleState(gem));
            }
        }

        public void OnPressed(bool pressed, GemController gem) { }

        public void OnDrag(GemController gem) { }
    }
}
