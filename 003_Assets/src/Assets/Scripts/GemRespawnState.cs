using UnityEngine;

namespace Assets.Scripts
{
    /// <summary>
    /// New gem: it waits above the board, then falls into its cell.
    /// </summary>
    public class GemRespawnState : IGemState
    {
        private readonly Vector2 moveToLocation;
        private readonly Vector2 moveToDirection;
        private float delay;

        /// <summary>
        /// The gem starts one row above the board. The lowest new gem of a column falls first, the others follow
        /// row by row: FirstRespawnDuration apart when the whole board is created, RespawnRowDelay apart when
        /// a column is refilled (there RespawnGlobalDelay is negative: minus the rows that stay filled).
        /// </summary>
        /// <param name="gem">The new gem, already in its cell</param>
        /// <param name="fullRespawn">Is the whole board created</param>
        public GemRespawnState(GemController gem, bool fullRespawn)
        {
            var cachedTransform = gem.transform;
            // Row -1 is one cell above the top row: y = 280 + 80 = 360.
            cachedTransform.localPosition = GridModel.GetPosition(gem.X, -1);
            moveToLocation = GridModel.GetPosition(gem.X, gem.Y);
            moveToDirection = (moveToLocation - (Vector2) cachedTransform.localPosition).normalized;
            // Whole board: row 7 adds nothing, row 0 adds 7 × FirstRespawnDuration. Refill: row 7
            // adds 1 × RespawnRowDelay, row 0 adds 8 ×, before the global delay is added.
            delay = gem.RespawnGlobalDelay + (fullRespawn
                ? (GridModel.FieldSize - 1 - gem.Y) * GemController.FirstRespawnDuration
                : (GridModel.FieldSize - gem.Y) * GemController.RespawnRowDelay);
            gem.collider2D.enabled = false;
            gem.GridModel.OnGemBusy();
        }

        public bool IsRespawn { get { return true; } }

        public bool IsBusy { get { return true; } }

        public void Update(float time, GemController gem)
        {
            // The frame that uses up the delay does not move. The fall starts on the next frame,
            // and the overshoot is not carried over.
            if (delay > 0f)
            {
                delay -= time;
                return;
            }

            if (!gem.MovementUpdate(time, moveToLocation, moveToDirection, GemController.FallVelocity))
            {
                return;
            }

            gem.GridModel.OnGemReady();
            // Counts the landing as a board change, which restarts the detector's hint timer.
            ++gem.GridModel.WorldVersion;
            gem.SetState(new GemIdleState(gem));
        }

        public void OnPressed(bool pressed, GemController gem) { }

        public void OnDrag(GemController gem) { }
    }
}
