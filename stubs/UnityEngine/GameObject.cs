// Stand-in for UnityEngine.GameObject (Unity engine): a node of the scene tree with its components, active flag and
// layer; AddComponent / GetComponent(s), SetActive (Awake on first activation, coroutines stopped on deactivation),
// SendMessage, Find, and the Unity 4 shortcuts that the scripts use (particleSystem, collider2D, rigidbody2D).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();

        internal bool activeSelfFlag = true;

        /// <summary>Set by Host.MakePrefab: this object and everything under it is an asset, not part of the scene.</summary>
        internal bool asset;

        public GameObject(string name)
        {
            this.name = name;
            Host.Register(this);
            this.AddComponentInternal(typeof(Transform));
        }

        public int layer { get; set; }

        public Transform transform => (Transform)this.components[0];

        public bool activeSelf => this.activeSelfFlag;

        /// <summary>Active itself and all its parents, alive, and part of the scene (prefabs never are).</summary>
        public bool activeInHierarchy
        {
            get
            {
                if (this.destroyed)
                {
                    return false;
                }

                for (var t = this.transform; t != null; t = t.parentTransform)
                {
                    if (!t.gameObject.activeSelfFlag || t.gameObject.asset)
                    {
                        return false;
                    }
                }

                return true;
            }
        }

        /// <summary>Active itself and all its parents, whether or not in the scene.</summary>
        internal bool ActiveInTree
        {
            get
            {
                for (var t = this.transform; t != null; t = t.parentTransform)
                {
                    if (!t.gameObject.activeSelfFlag)
                    {
                        return false;
                    }
                }

                return true;
            }
        }

        internal bool IsAsset
        {
            get
            {
                for (var t = this.transform; t != null; t = t.parentTransform)
                {
                    if (t.gameObject.asset)
                    {
                        return true;
                    }
                }

                return false;
            }
        }

        public ParticleSystem particleSystem => this.GetComponent<ParticleSystem>();
        public Collider2D collider2D => this.GetComponent<Collider2D>();
        public Rigidbody2D rigidbody2D => this.GetComponent<Rigidbody2D>();

        public void SetActive(bool value)
        {
            if (this.activeSelfFlag == value || this.destroyed)
            {
                return;
            }

            var was = this.activeInHierarchy;
            this.activeSelfFlag = value;
            Host.HierarchyChanged(this, was);
        }

        public T AddComponent<T>() where T : Component => (T)this.AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            if (this.destroyed)
            {
                throw new InvalidOperationException("AddComponent on the destroyed object " + this.name);
            }

            if (type == typeof(Transform))
            {
                Debug.LogError("Can't add component 'Transform' to " + this.name + " because such a component is already added");
                return null;
            }

            var component = this.AddComponentInternal(type);
            if (this.activeInHierarchy)
            {
                Host.Activate(component);
            }

            return component;
        }

        /// <summary>Makes and attaches a component without Awake (Instantiate sets its fields first).</summary>
        internal Component AddComponentInternal(Type type)
        {
            var component = (Component)Activator.CreateInstance(type, true);
            component.owner = this;
            this.components.Add(component);
            Host.Register(component);
            return component;
        }

        public T GetComponent<T>()
        {
            foreach (var c in this.components)
            {
                if (c is T found && !c.destroyed)
                {
                    return found;
                }
            }

            return default;
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var found = new List<T>();
            Collect(this.transform, includeInactive, found);
            return found.ToArray();
        }

        private static void Collect<T>(Transform t, bool includeInactive, List<T> found)
        {
            var go = t.gameObject;
            if (!includeInactive && !go.ActiveInTree)
            {
                return;
            }

            found.AddRange(go.components.Where(c => !c.destroyed).OfType<T>());
            foreach (var child in t.children.ToList())
            {
                Collect(child, includeInactive, found);
            }
        }

        public void SendMessage(string methodName) => Host.SendMessage(this, methodName, false, null);

        public void SendMessage(string methodName, object value) => Host.SendMessage(this, methodName, true, value);

        /// <summary>The first active scene object of that name.</summary>
        public static GameObject Find(string name) =>
            Host.LiveObjects().FirstOrDefault(o => o.name == name && o.activeInHierarchy);
    }
}
