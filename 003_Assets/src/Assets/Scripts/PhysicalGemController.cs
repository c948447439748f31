/*
 * Drives one falling gem that belongs to PhysicalGemPool. Activate sets its sprite and position,
 * clears its 2D body's motion and adds a random spin. FixedUpdate hands it back after five seconds
 * of physics time or once it falls below y -1000. The isActive flag turns repeated Activate or
 * Deactivate calls into no-ops, so a live gem is pushed back to the pool once per activation.
 */
using UnityEngine;

namespace Assets.Scripts
{
    public class PhysicalGemController : MonoBehaviour
    {
        public float Torque;
        public tk2dSprite Sprite;

        [HideInInspector]
        public PhysicalGemPool Pool;

        float lifeTime;
        bool isActive;

        public void Activate(string sprite, Vector3 position)
        {
            if (isActive)
                return;

            lifeTime = 0;

            Sprite.SetSprite(sprite);
            gameObject.transform.localPosition = position;
            gameObject.SetActive(isActive = true);

            rigidbody2D.angularVelocity = 0;
            rigidbody2D.velocity = Vector2.zero;
            rigidbody2D.AddTorque(Random.Range(-Torque, Torque));
        }

        void FixedUpdate()
        {
            lifeTime += Time.fixedDeltaTime;

            if (lifeTime < 5)
            {
                if (transform.localPosition.y > -1000)
                    return;
            }

            Deactivate();
        }

        public void Deactivate()
        {
            if (!isActive)
                return;

            gameObject.SetActive(isActive = false);
            Pool.Return(gameObject, this);
        }
    }
}
