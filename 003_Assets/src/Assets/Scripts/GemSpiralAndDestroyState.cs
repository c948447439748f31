/*
 * Spins a gem inward around the local origin while shrinking and fading it, then deactivates it.
 * The constructor turns the start position into a radius and a signed angle, scales both speeds by
 * the gem's distance from the centre, and marks the grid busy. Update shrinks the radius, advances
 * the angle and rebuilds the position until the radius reaches 10.
 */
using UnityEngine;

namespace Assets.Scripts
{
    public class GemSpiralAndDestroyState : IGemState
    {
        private readonly Vector2 moveFromPosition;
        private readonly float angularVelocity;
        private float radius;
        private readonly float radiusVelocity;
        private float angleRadians;
        private readonly float initialRadius;
        private readonly Transform cachedTransform;

        public GemSpiralAndDestroyState(GemController gem, float angularVelocity, float radiusVelocity)
        {
            this.cachedTransform = gem.transform;
            this.moveFromPosition = this.cachedTransform.localPosition;
            this.radius = Vector2.Distance(this.moveFromPosition, Vector2.zero);
            this.initialRadius = this.radius;
            // Vector2.Angle is unsigned (0 to 180 degrees). The cross product's z is positive when
            // the vector toward the centre points up, that is, when the gem is below the centre,
            // and the angle is then negated. A gem at (0, -100) gets 90°, negated to -90°, and
            // cos/sin give back (0, -100).
            this.angleRadians = Vector2.Angle(Vector2.right, this.moveFromPosition.normalized) * Mathf.Deg2Rad;
            Vector2 to = Vector2.zero - this.moveFromPosition;
            if (Vector3.Cross(Vector2.right, to.normalized).z > 0f)
                this.angleRadians = -this.angleRadians;
            float cornerDistance = Vector2.Distance(Vector2.zero, GridModel.GetPosition(0, 0));
            // Speeds scale with the square of the start radius over the centre-to-corner distance,
            // and radii under 200 count as 200. A gem at the corner distance gets factor 1; one at
            // half that distance (if at least 200) gets 0.25.
            float velocityFactor = Mathf.Pow(Mathf.Max(this.radius, 200f) / cornerDistance, 2f);
            this.angularVelocity = angularVelocity * velocityFactor;
            this.radiusVelocity = radiusVelocity * velocityFactor;
            gem.collider2D.enabled = false;
            gem.GridModel.OnGemBusy();
            gem.Hint.Clear(true);
            gem.Hint.Stop(true);
        }

        public bool IsRespawn { get { return false; } }

        public bool IsBusy { get { return true; } }

        public void Update(float time, GemController gem)
        {
            this.radius -= this.radiusVelocity * time;
            if (this.radius <= 10f)
            {
                // Snaps exactly to the centre and keeps z. The spiral steps below assign a
                // Vector2, which sets z to 0.
                this.cachedTransform.localPosition = new Vector3(0.0f, 0.0f, this.cachedTransform.localPosition.z);
                gem.GridModel.OnGemReady();
                gem.Deactivate();
            }
            else
            {
                this.angleRadians += this.angularVelocity * time;
                this.cachedTransform.localPosition = new Vector2(Mathf.Cos(this.angleRadians) * this.radius, Mathf.Sin(this.angleRadians) * this.radius);
                // Fade and shrink both follow the share of the radius used up. At half the initial
                // radius, alpha is 0.5 and the scale is halfway from DefaultScale to 0.1.
                gem.Sprite.color = Color.Lerp(Color.white, new Color(1f, 1f, 1f, 0.0f), 1f - this.radius / this.initialRadius);
                this.cachedTransform.localScale = Vector3.Lerp(GemController.DefaultScale, new Vector3(0.1f, 0.1f, 1f), 1f - this.radius / this.initialRadius);
            }
        }

        public void OnPressed(bool pressed, GemController gem) { }

        public void OnDrag(GemController gem) { }
    }
}
