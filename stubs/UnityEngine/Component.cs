// Stand-in for UnityEngine.Component, Behaviour and Transform (Unity engine): what a component reaches through its
// object, the enabled flag and the transform tree (local position, rotation and scale; world
// position = parent.position + parent.lossyScale * localPosition, rotation ignored).
using System.Collections.Generic;

namespace UnityEngine
{
    public class Component : Object
    {
        internal GameObject owner;

        internal bool awoken;

        public GameObject gameObject => this.owner;

        public Transform transform => this.owner.transform;

        public override string name
        {
            get => this.owner.name;
            set => this.owner.name = value;
        }

        public ParticleSystem particleSystem => this.owner.particleSystem;
        public Collider2D collider2D => this.owner.collider2D;
        public Rigidbody2D rigidbody2D => this.owner.rigidbody2D;

        /// <summary>Whether the engine counts this component as enabled (Behaviour.enabled; other components always).</summary>
        internal virtual bool IsEnabled => true;

        public T GetComponent<T>() => this.owner.GetComponent<T>();
        public T[] GetComponentsInChildren<T>(bool includeInactive) => this.owner.GetComponentsInChildren<T>(includeInactive);
        public void SendMessage(string methodName) => this.owner.SendMessage(methodName);
        public void SendMessage(string methodName, object value) => this.owner.SendMessage(methodName, value);

        // The engine's own hooks: awaking, becoming active (and enabled), a frame, a physics step.
        internal virtual void EngineAwake()
        {
        }

        internal virtual void EngineEnable()
        {
        }

        internal virtual void EngineUpdate()
        {
        }

        internal virtual void EngineFixedUpdate()
        {
        }
    }

    public class Behaviour : Component
    {
        [SerializeField]
        private bool m_Enabled = true;

        public bool enabled
        {
            get => this.m_Enabled;
            // This setter only stores the flag; unlike Unity, where changing enabled on an active
            // object runs the component's OnEnable or OnDisable, nothing is called here.
            set => this.m_Enabled = value;
        }

        public bool isActiveAndEnabled => this.m_Enabled && this.owner.activeInHierarchy;

        internal override bool IsEnabled => this.m_Enabled;
    }

    public class Transform : Component
    {
        [SerializeField]
        private Vector3 m_LocalPosition;

        [SerializeField]
        private Quaternion m_LocalRotation = Quaternion.identity;

        [SerializeField]
        private Vector3 m_LocalScale = Vector3.one;

        internal Transform parentTransform;

        internal readonly List<Transform> children = new List<Transform>();

        public Vector3 localPosition
        {
            get => this.m_LocalPosition;
            set => this.m_LocalPosition = value;
        }

        public Quaternion localRotation
        {
            get => this.m_LocalRotation;
            set => this.m_LocalRotation = value;
        }

        public Vector3 localScale
        {
            get => this.m_LocalScale;
            set => this.m_LocalScale = value;
        }

        public Vector3 lossyScale =>
            this.parentTransform == null ? this.m_LocalScale : Vector3.Scale(this.parentTransform.lossyScale, this.m_LocalScale);

        public Vector3 position
        {
            get => this.parentTransform == null
                       ? this.m_LocalPosition
                       : this.parentTransform.position + Vector3.Scale(this.parentTransform.lossyScale, this.m_LocalPosition);
            set => this.m_LocalPosition = this.parentTransform == null ? value : this.parentTransform.ToLocal(value);
        }

        /// <summary>Setting it keeps localPosition (the object moves with its new parent).</summary>
        public Transform parent
        {
            get => this.parentTransform;
            // Unlike Unity, whose parent setter keeps the world position and moves localPosition
            // to match, this stub changes the world position whenever the new parent's position or
            // scale differs.
            set
            {
                if (value == this.parentTransform)
                {
                    return;
                }

                for (var t = value; t != null; t = t.parentTransform)
                {
                    if (t == this)
                    {
                        Debug.LogError("Can't make " + this.name + " a child of itself or of its own child");
                        return;
                    }
                }

                var was = this.owner.activeInHierarchy;
                this.parentTransform?.children.Remove(this);
                this.parentTransform = value;
                value?.children.Add(this);
                Host.HierarchyChanged(this.owner, was);
            }
        }

        public int childCount => this.children.Count;

        public Transform GetChild(int index) => this.children[index];

        private Vector3 ToLocal(Vector3 world)
        {
            var offset = world - this.position;
            var scale = this.lossyScale;
            return new Vector3(Divide(offset.x, scale.x), Divide(offset.y, scale.y), Divide(offset.z, scale.z));
        }

        private static float Divide(float a, float b) => b == 0f ? 0f : a / b;
    }
}
