// Stand-in for Unity's 2D physics and particles (Unity engine): Collider2D is an enabled flag; Rigidbody2D falls
// under Physics2D.gravity, moving transform.localPosition, in fixed steps; ParticleSystem is data (playing state,
// time) advanced by the frames. No collisions, nothing drawn.
namespace UnityEngine
{
    /// <summary>
    /// Moves and turns a 2D body's transform under gravity in fixed steps, and gives particle
    /// systems a play state and a clock that Update advances, looping or stopping at duration.
    /// </summary>
    public static class Physics2D
    {
        /// <summary>The project's gravity, in scene units (pixels) per second squared.</summary>
        public static Vector2 gravity = new Vector2(0f, -1500f);
    }

    public class Collider2D : Behaviour
    {
    }

    public class Rigidbody2D : Component
    {
        private float torque;

        private float rotation;

        public Vector2 velocity { get; set; }

        /// <summary>Degrees per second.</summary>
        public float angularVelocity { get; set; }

        /// <summary>Acts during the next physics step, on a unit moment of inertia.</summary>
        public void AddTorque(float torque) => this.torque += torque;

        internal override void EngineFixedUpdate()
        {
            var dt = Time.fixedDeltaTime;
            this.velocity += Physics2D.gravity * dt;
            this.angularVelocity += this.torque * Mathf.Rad2Deg * dt;
            this.torque = 0f;
            var t = this.transform;
            t.localPosition += (Vector3)(this.velocity * dt);
            if (this.angularVelocity != 0f)
            {
                this.rotation += this.angularVelocity * dt;
                t.localRotation = Quaternion.Euler(0f, 0f, this.rotation);
            }
        }
    }

    public class ParticleSystem : Component
    {
        public bool playOnAwake = true;

        public bool loop = true;

        public float duration = 5f;

        public float playbackSpeed = 1f;

        public Color startColor = Color.white;

        public float time { get; set; }

        public bool isPlaying { get; private set; }

        public void Play(bool withChildren = true)
        {
            foreach (var system in this.Systems(withChildren))
            {
                if (!system.isPlaying)
                {
                    system.isPlaying = true;
                    system.time = 0f;
                }
            }
        }

        public void Stop(bool withChildren = true)
        {
            foreach (var system in this.Systems(withChildren))
            {
                system.isPlaying = false;
            }
        }

        /// <summary>
        /// Empty here and in Emit, so nothing is cleared or emitted, whereas Unity's remove all
        /// particles or emit count of them.
        /// </summary>
        public void Clear(bool withChildren = true)
        {
        }

        public void Emit(int count)
        {
        }

        private ParticleSystem[] Systems(bool withChildren) =>
            withChildren ? this.GetComponentsInChildren<ParticleSystem>(true) : new[] { this };

        internal override void EngineEnable()
        {
            if (this.playOnAwake)
            {
                this.Play(false);
            }
        }

        internal override void EngineUpdate()
        {
            if (!this.isPlaying)
            {
                return;
            }

            this.time += Time.deltaTime * this.playbackSpeed;
            if (this.time < this.duration)
            {
                return;
            }

            if (this.loop && this.duration > 0f)
            {
                this.time %= this.duration;
            }
            else
            {
                this.time = this.duration;
                this.isPlaying = false;
            }
        }
    }
}
