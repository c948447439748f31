using System;
using GameModel;
using UnityEngine;

namespace Assets.Scripts
{
    /// <summary>
    /// Pooled gem view driven by an IGemState; Activate and Deactivate bracket each use, and a null
    /// state means the gem is back in the pool.
    /// </summary>
    public class GemController : MonoBehaviour
    {
        /// <summary>
        /// Default scale of gem.
        /// </summary>
        public static readonly Vector3 DefaultScale = new Vector3(1f, 1f, 1f);

        /// <summary>
        /// Random blink beginning delay.
        /// </summary>
        private const float randomBlinkBegin = 5f;

        /// <summary>
        /// Random blink ending delay.
        /// </summary>
        private const float randomBlinkEnd = 15f;

        /// <summary>
        /// Gem fall velocity.
        /// </summary>
        public const float FallVelocity = 1200f;

        /// <summary>
        /// Gem move velocity.
        /// </summary>
        public const float MoveVelocity = 800f;

        /// <summary>
        /// Gems merge velocity.
        /// </summary>
        public const float MergeVelocity = 400f;

        /// <summary>
        /// First respawn duration.
        /// </summary>
        public const float FirstRespawnDuration = 0.1f;

        /// <summary>
        /// Each row fall delay for procedural respawn.
        /// </summary>
        public const float RespawnRowDelay = 0.2f;

        /// <summary>
        /// Pause before fall after swap.
        /// </summary>
        public const float SwapPauseDuration = 0.2f;

        /// <summary>
        /// Pause after fall.
        /// </summary>
        public const float FallPauseDuration = 0.4f;

        /// <summary>
        /// Pause after each fall.
        /// </summary>
        public const float PostFallPauseDuration = 0.05f;

        /// <summary>
        /// Gem type.
        /// </summary>
        public CellType CellType;

        /// <summary>
        /// Glitter particle system reference.
        /// </summary>
        public ParticleSystem Glitter;

        /// <summary>
        /// Hint particle system reference.
        /// </summary>
        public ParticleSystem Hint;

        /// <summary>
        /// Sprite component
        /// </summary>
        public tk2dSprite Sprite;

        /// <summary>
        /// All indicators that are shown when power activated.
        /// </summary>
        public GameObject[] PowerIndicators;

        /// <summary>
        /// X coordinate in the grid.
        /// </summary>
        [HideInInspector]
        public int X;

        /// <summary>
        /// Y coordinate in the grid.
        /// </summary>
        [HideInInspector]
        public int Y;

        /// <summary>
        /// Cached original color used for effects.
        /// </summary>
        [HideInInspector]
        public Color OriginalColor;

        /// <summary>
        /// Gets or sets the grid model.
        /// </summary>
        /// <value>The grid model.</value>
        [HideInInspector]
        public GridModel GridModel;

        [HideInInspector]
        public float RespawnGlobalDelay;

        /// <summary>
        /// Gets or sets the pool.
        /// </summary>
        /// <value>The pool.</value>
        [HideInInspector]
        public ArrayStack<GemPair> Pool;

        /// <summary>
        /// Is power active.
        /// </summary>
        [HideInInspector]
        public bool PowerActive;

        /// <summary>
        /// Is movement hint shown.
        /// </summary>
        [HideInInspector]
        public bool MovementHint;

        /// <summary>
        /// Additional time granted by this gem in timed games.
        /// </summary>
        [HideInInspector]
        public int AdditionalTime;

        /// <summary>
        /// Gets or sets the level of the epic.
        /// </summary>
        /// <value>The level of the epic. -1 - default sprite, [0, count) - epic sprite</value>
        [HideInInspector]
        public int EpicLevel;

        /// <summary>
        /// Deactivate always uses this pool, and CheckTime uses it on payout, so it must be set
        /// before the gem is released.
        /// </summary>
        [HideInInspector]
        public TimeLabelPool LabelPool;

        /// <summary>
        /// Timer before next random blink showing.
        /// </summary>
        private float randomBlinkTime;

        /// <summary>
        /// Current state.
        /// </summary>
        private IGemState state;
        
        /// <summary>
        /// Is gem currently activated. If it active, it must not be released to pool.
        /// </summary>
        private bool activated;

        /// <summary>
        /// Cached power indicator state.
        /// </summary>
        private bool powerActive;

        /// <summary>
        /// Additional time cache.
        /// </summary>
        private int additionalTime;

        /// <summary>
        /// Label descriptor for time indication.
        /// </summary>
        private LabelDescriptor timeLabelDescriptor;

        /// <summary>
        /// Cached hint state.
        /// </summary>
        private bool movementHint;

        /// <summary>
        /// Cached default sprite name.
        /// </summary>
        private string defaultSprite;

        /// <summary>
        /// Cached transform.
        /// </summary>
        private Transform cachedTransform;

        /// <summary>
        /// The sprite's mesh render, used for culling manipulation.
        /// </summary>
        [HideInInspector]
        public MeshRenderer MeshRenderer;

        /// <summary>
        /// Init gem cache.
        /// </summary>
        private void Awake()
        {
            // Cached from the prefab before any tint or sprite change, so Activate can restore the
            // look after the gem is reused.
            OriginalColor = Sprite.color;
            EpicLevel = -1;
            defaultSprite = Sprite.CurrentSprite.name;
            MeshRenderer = gameObject.GetComponent<MeshRenderer>();
            cachedTransform = transform;
        }

        /// <summary>
        /// Activate gem.
        /// </summary>
        /// <param name="fullRespawn">Is this respawn after swap or full level start.</param>
        public void Activate(bool fullRespawn)
        {
            // A gem must go through Deactivate before it can be activated again.
            if (activated)
            {
                throw new Exception("already activated");
            }

            // The first blink comes after a random 5 to 15 seconds, so gems spawned together do
            // not glitter in step.
            randomBlinkTime = UnityEngine.Random.Range(randomBlinkBegin, randomBlinkEnd);
            ActivateParticleSystems();
            Sprite.color = OriginalColor;
            // EpicLevel -1 selects the cached default sprite; any other value picks an epic sprite
            // by trophy index and level.
            Sprite.SetSprite(EpicLevel == -1 ? defaultSprite : ScoresController.GetSpriteName(ScoresController.TrophyIndex(CellType), EpicLevel));
            cachedTransform.localScale = DefaultScale;
            NGUITools.SetActive(gameObject, true);
            activated = true;
            // Public flags and their cached copies are reset together, so the first Update sees no
            // change and does not toggle indicators or the hint.
            PowerActive = false;
            powerActive = false;
            MovementHint = false;
            movementHint = false;
            timeLabelDescriptor = null;
            additionalTime = 0;
            AdditionalTime = 0;

            // Every activation starts in the respawn state, which also holds back power indicators
            // and the time label.
            state = new GemRespawnState(this, fullRespawn);
        }

        /// <summary>
        /// Sets the default state of the particle systems.
        /// </summary>
        private void ActivateParticleSystems()
        {
            // Glitter is set to non-looping, so it only shows the single particles emitted by
            // UpdateGlitter.
            Glitter.playOnAwake = false;
            Glitter.loop = false;
            Glitter.Clear(true);
            Glitter.Stop(true);
            Hint.playOnAwake = false;
            Hint.Clear(true);
            Hint.Stop(true);

            foreach (var indicator in PowerIndicators)
            {
                indicator.SetActive(false);
            }
        }

        /// <summary>
        /// Deactivate gem.
        /// </summary>
        public void Deactivate()
        {
            if (!activated)
            {
                throw new Exception("not activated");
            }

            Glitter.Clear(true);
            Glitter.Stop(true);
            Hint.Clear(true);
            Hint.Stop(true);
            // A null state marks the gem inactive, so Update does nothing until the next Activate.
            state = null;

            NGUITools.SetActive(gameObject, false);
            activated = false;

            // return this back to pool
            Pool.Push(new GemPair(gameObject, this));

            LabelPool.Return(timeLabelDescriptor);
            timeLabelDescriptor = null;

            // Reset so the next activation shows the default sprite unless a new level is set
            // first.
            EpicLevel = -1;
        }

        private void Update()
        {
            if (state == null)
            {
                return;
            }

            // additional time label for timed levels
            UpdateTimeLabel();

            var delta = Time.deltaTime;
            state.Update(delta, this);
            
            UpdateGlitter(delta);

            // Indicator changes wait until respawn ends; the cached value still differs then, so
            // they sync on that frame.
            if (powerActive != PowerActive && !state.IsRespawn)
            {
                powerActive = PowerActive;
                foreach (var indicator in PowerIndicators)
                {
                    indicator.SetActive(powerActive);
                }
            }

            // The hint particle system is started or stopped only on a change, not every frame.
            if (movementHint != MovementHint)
            {
                movementHint = MovementHint;
                
                if (movementHint)
                {
                    Hint.Play(true);
                }
                else
                {
                    Hint.Clear(true);
                    Hint.Stop(true);
                }
            }
        }

        /// <summary>
        /// Update time claim label.
        /// </summary>
        private void UpdateTimeLabel()
        {
            // No label while the gem respawns; it appears on the first frame afterward because
            // additionalTime still differs from AdditionalTime.
            if (state != null && state.IsRespawn)
            {
                return;
            }

            if (additionalTime != AdditionalTime)
            {
                additionalTime = AdditionalTime;
                LabelPool.Return(timeLabelDescriptor);
                timeLabelDescriptor = null;
                
                if(additionalTime > 0)
                {
                    // Same offset as the per-frame follow below; change both together.
                    var position = cachedTransform.localPosition + new Vector3(-4, 2);
                    // GetColor gives Gray near white (240, 240, 240), so a darker color is passed
                    // in its place.
                    timeLabelDescriptor = LabelPool.Get(
                        position, 
                        new Vector3(48, 48, 50),
                        100, UnityEngine.Color.white, 
                        CellType == GameModel.CellType.Gray ? 
                        new Color32(115, 149, 159, 255) : CellTypeTools.GetColor(CellType));

                    timeLabelDescriptor.Label.text = StringPool.GetScoreNumber(AdditionalTime);
                }
            }

            if (timeLabelDescriptor != null)
            {
                timeLabelDescriptor.Transform.localPosition = cachedTransform.localPosition + new Vector3(-4, 2);
            }
        }

        /// <summary>
        /// Does single update for glitter in gem.
        /// </summary>
        /// <param name="delta">time of last frame</param>
        private void UpdateGlitter(float delta)
        {
            // Each blink emits a single glitter particle, then waits another random 5 to 15
            // seconds.
            randomBlinkTime -= delta;
            if (randomBlinkTime > 0)
            {
                return;
            }

            randomBlinkTime = UnityEngine.Random.Range(randomBlinkBegin, randomBlinkEnd);
            Glitter.Emit(1);
        }

        /// <summary>
        /// Handles press of gem.
        /// </summary>
        /// <param name="pressed">Is this press or release events</param>
        private void OnPress(bool pressed)
        {
            state.OnPressed(pressed, this);
        }

        /// <summary>
        /// Handles drag, when gem pressed, and user moves finger away.
        /// </summary>
        /// <param name="delta">Indicates move direction, unused</param>
        private void OnDrag(Vector2 delta)
        {
            state.OnDrag(this);
        }

        /// <summary>
        /// Does single iteration of movement.
        /// </summary>
        /// <param name="delta">dt of last frame</param>
        /// <param name="moveToLocation">Location where gem must go</param>
        /// <param name="moveToDirection">Direction to move gem to</param>
        /// <param name="velocity">Velocity of gem per second</param>
        /// <returns>Is movement done</returns>
        public bool MovementUpdate(
            float delta, 
            Vector2 moveToLocation, 
            Vector2 moveToDirection, 
            float velocity)
        {
            // distance to go
            var distance = Vector2.Distance(cachedTransform.localPosition, moveToLocation);

            // full path length per this iteration
            var moveLength = moveToDirection * delta * velocity;
            // Snaps to the target when the next step would overshoot. With velocity 1200, delta
            // 0.02 and a unit direction, the step is 24 units, so any remaining distance below 24
            // finishes the move. The direction's length scales the step.
            if(distance < moveLength.magnitude || distance <= 0.01f)
            {
                // move completed, set final position
                cachedTransform.localPosition = moveToLocation;
                return true;
            }

            // move gem
            cachedTransform.localPosition += (Vector3)moveLength;

            // signal that iteratioin done
            return false;
        }

        /// <summary>
        /// Does the procedure of merging this dot with another location, and destroy this dot.
        /// </summary>
        /// <param name="location">location relative to gem location</param>
        /// <param name="velocity">velocity for move</param>
        public void MergeAndDestroy(Vector2 location, float velocity)
        {
            // Callers must check IsBusy first; a busy gem throws rather than dropping its current
            // state.
            if (IsBusy)
            {
                throw new Exception("MergeAndDestroy/IsBusy");
            }

            state = new GemMergeAndDestroyState(this, location, velocity);
        }

        /// <summary>
        /// Initiate spiral effect for this gem dot, and destroy its after effect.
        /// </summary>
        public void SpiralAndDestroy()
        {
            if (IsBusy)
            {
                throw new Exception("SpiralAndDestroy/IsBusy");
            }

            PowerActive = false;
            state = new GemSpiralAndDestroyState(this, 20f, 175f);
        }

        /// <summary>
        /// Gets a value indicating whether this instance is busy.
        /// </summary>
        /// <value><c>true</c> if this instance is busy; otherwise, <c>false</c>.</value>
        public bool IsBusy
        {
            get
            {
                // Requires an active gem; after Deactivate the state is null.
                return state.IsBusy;
            }
        }

        /// <summary>
        /// Sets the state.
        /// </summary>
        /// <param name="gemState">New state.</param>
        public void SetState(IGemState gemState)
        {
            // Replaces the state with no busy check, unlike MergeAndDestroy and SpiralAndDestroy.
            state = gemState;
        }

        /// <summary>
        /// Collects additional time if level is timed.
        /// </summary>
        /// <param name="gameData">Game data.</param>
        public void CheckTime(GameData gameData)
        {
            // Only gems with a positive bonus in a timed game pay out.
            if (AdditionalTime <= 0 || !GameModel.GameTypeTools.IsTimed(gameData.GameType))
            {
                return;
            }

            // Subtracts the bonus from PlayTime, clamped at zero: PlayTime 3 with a bonus of 5
            // gives 0, not -2. Both bonus fields are then zeroed, so the next UpdateTimeLabel sees
            // no change and does not recreate the label.
            gameData.PlayTime = Mathf.Max(0f, gameData.PlayTime - AdditionalTime);
            AdditionalTime = 0;
            additionalTime = 0;
            LabelPool.ReturnWithEffect(timeLabelDescriptor);
            timeLabelDescriptor = null;
        }
    }
}
