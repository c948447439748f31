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
            this.angleRadians = Vector2.Angle(Vector2.right, this.moveFromPosition.normalized) * Mathf.Deg2Rad;
            Vector2 to = Vector2.zero - this.moveFromPosition;
            if ((double) Vector3.Cross((Vector3) Vector2.right, (Vector3) to.normalized).z > 0.0)
                this.angleRadians = -this.angleRadians;
            float f = Vector2.Distance(Vector2.zero, (Vector2) GridModel.GetPosition(0, 0));
            float num = Mathf.Pow(Mathf.Max(this.radius, 200f) / f, 2f);
            this.angularVelocity = angularVelocity * num;
            this.radiusVelocity = radiusVelocity * num;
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
            if ((double) this.radius <= 10.0)
            {
                this.cachedTransform.localPosition = new Vector3(0.0f, 0.0f, this.cachedTransform.localPosition.z);
                gem.GridModel.OnGemReady();
                gem.Deactivate();
            }
            else
            {
                this.angleRadians += this.angularVelocity * time;
                this.cachedTransform.localPosition = (Vector3) new Vector2(Mathf.Cos(this.angleRadians) * this.radius, Mathf.Sin(this.angleRadians) * this.radius);
                gem.Sprite.color = Color.Lerp(Color.white, new Color(1f, 1f, 1f, 0.0f), 1f - this.radius / this.initialRadius);
                this.cachedTransform.localScale = Vector3.Lerp(GemController.DefaultScale, new Vector3(0.1f, 0.1f, 1f), 1f - this.radius / this.initialRadius);
            }
        }

        public void OnPressed(bool pressed, GemController gem) { }

        public void OnDrag(GemController gem) { }
    }
}
