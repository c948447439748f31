/*
 * Slides a gem in a straight line toward a given point at a fixed velocity while fading it out,
 * then deactivates it. The constructor records the start point and direction, marks the grid busy
 * and disables the collider. Each Update either finishes the move or recomputes the alpha from the
 * distance still left.
 */
using UnityEngine;

namespace Assets.Scripts
{
    public class GemMergeAndDestroyState : IGemState
    {
        private readonly Vector2 moveFromPosition;
        private readonly Vector2 moveToLocation;
        private readonly float velocity;
        private readonly Vector2 moveToDirection;
        private readonly Transform cachedTransform;

        public GemMergeAndDestroyState(GemController gem, Vector2 moveToLocation, float velocity)
        {
            this.cachedTransform = gem.transform;
            this.moveFromPosition = this.cachedTransform.localPosition;
            this.moveToLocation = moveToLocation;
            this.velocity = velocity;
            this.moveToDirection = (moveToLocation - this.moveFromPosition).normalized;
            gem.GridModel.OnGemBusy();
            gem.Hint.Clear(true);
            gem.Hint.Stop(true);
            gem.collider2D.enabled = false;
        }

        public bool IsRespawn { get { return false; } }

        public bool IsBusy { get { return true; } }

        public void Update(float time, GemController gem)
        {
            if (gem.MovementUpdate(time, this.moveToLocation, this.moveToDirection, this.velocity))
            {
                // OnGemReady balances the constructor's OnGemBusy before the gem is deactivated.
                gem.GridModel.OnGemReady();
                gem.Deactivate();
            }
            else
            {
                float distance = Vector2.Distance(this.cachedTransform.localPosition, this.moveToLocation);
                // Alpha falls with the share of the path covered. With 100 units from start to
                // target and 25 left, 1 - 25/100 = 0.75, so alpha is 0.25.
                gem.Sprite.color = Color.Lerp(Color.white, new Color(1f, 1f, 1f, 0.0f), 1f - distance / Vector2.Distance(this.moveFromPosition, this.moveToLocation));
            }
        }

        public void OnPressed(bool pressed, GemController gem) { }

        public void OnDrag(GemController gem) { }
    }
}
