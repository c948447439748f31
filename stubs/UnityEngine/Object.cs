// Stand-in for UnityEngine.Object (Unity engine): name, the "alive" test (`if (obj)`: false once Host.Clear destroyed
// it) and Instantiate (a deep copy of an object tree as Unity's serializer makes it, references inside the tree
// pointing at the copies); also HideFlags and the [SerializeField] / [HideInInspector] attributes.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    /// <summary>
    /// Provides the base object type, with a name, hide flags and the alive test, and Instantiate,
    /// which hands a GameObject or Component original to Copier. Copier first builds the whole
    /// copied hierarchy, filling a map from each original object, transform and component to its
    /// copy. Only then does it copy serialized fields, so references into the tree resolve to the
    /// copies. Field lists are cached per type under a lock.
    /// </summary>
    [Flags]
    public enum HideFlags
    {
        /// <summary>
        /// Unity defines more flags than the two here.
        /// </summary>
        None = 0,
        HideInHierarchy = 1
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class HideInInspector : Attribute
    {
    }

    public class Object
    {
        private string objectName = "";

        internal bool destroyed;

        public virtual string name
        {
            get => objectName;
            set => objectName = value;
        }

        public HideFlags hideFlags { get; set; }

        /// <summary>False for null and for a destroyed object, as in Unity.</summary>
        public static implicit operator bool(Object o) => o != null && !o.destroyed;

        /// <summary>A copy of the object's tree (for a component: of its object's tree, returning the copied component).</summary>
        public static Object Instantiate(Object original)
        {
            var map = new Dictionary<Object, Object>();
            switch (original)
            {
                case GameObject go:
                    return Copier.CopyTree(go, map);
                case Component component:
                    Copier.CopyTree(component.gameObject, map);
                    return map[component];
                // Unity's Instantiate also copies other objects, such as materials or textures;
                // this stub throws for anything that is not a GameObject or Component.
                default:
                    throw new ArgumentException("Instantiate: a GameObject or a Component, not " + (original?.GetType().Name ?? "null"));
            }
        }

        public override string ToString() => name + " (" + GetType().FullName + ")";
    }

    /// <summary>
    /// Copies a GameObject tree as Unity's Instantiate does: objects (names, active flags, layers), components made with
    /// their constructors, then their serialized fields (public or [SerializeField], not static, readonly, const or
    /// [NonSerialized]) copied: Unity objects remapped into the copy, arrays and lists made anew, [Serializable] classes
    /// copied deeply; fields of other types keep what the constructor gave them.
    /// </summary>
    internal static class Copier
    {
        private static readonly Dictionary<Type, FieldInfo[]> FieldCache = new Dictionary<Type, FieldInfo[]>();

        public static GameObject CopyTree(GameObject original, Dictionary<Object, Object> map)
        {
            var copy = CreateObjects(original, null, map);
            foreach (var pair in map.ToList())
            {
                if (pair.Key is Component source)
                {
                    CopyFields(source, pair.Value, map, 0);
                }
            }

            copy.name = original.name + "(Clone)";
            copy.transform.localPosition = original.transform.position;
            if (copy.activeInHierarchy)
            {
                Host.Transition(copy, true);
            }

            return copy;
        }

        private static GameObject CreateObjects(GameObject original, GameObject parent, Dictionary<Object, Object> map)
        {
            var copy = new GameObject(original.name)
                {
                    activeSelfFlag = original.activeSelfFlag, layer = original.layer, hideFlags = original.hideFlags
                };
            map[original] = copy;
            map[original.transform] = copy.transform;
            if (parent != null)
            {
                copy.transform.parentTransform = parent.transform;
                parent.transform.children.Add(copy.transform);
            }

            foreach (var component in original.components.Skip(1))
            {
                var c = copy.AddComponentInternal(component.GetType());
                c.hideFlags = component.hideFlags;
                map[component] = c;
            }

            foreach (var child in original.transform.children.ToList())
            {
                CreateObjects(child.gameObject, copy, map);
            }

            return copy;
        }

        private static void CopyFields(object source, object target, Dictionary<Object, Object> map, int depth)
        {
            foreach (var field in SerializedFields(source.GetType()))
            {
                field.SetValue(target, Convert(field.GetValue(source), map, depth));
            }
        }

        private static object Convert(object value, Dictionary<Object, Object> map, int depth)
        {
            switch (value)
            {
                case null:
                    return null;
                case Object o:
                    return map.TryGetValue(o, out var mapped) ? mapped : o;
                case string _:
                    return value;
                case Array array:
                    var newArray = Array.CreateInstance(array.GetType().GetElementType(), array.Length);
                    for (var i = 0; i < array.Length; i++)
                    {
                        newArray.SetValue(Convert(array.GetValue(i), map, depth), i);
                    }

                    return newArray;
                case IList list:
                    var newList = (IList)Activator.CreateInstance(value.GetType());
                    foreach (var item in list)
                    {
                        newList.Add(Convert(item, map, depth));
                    }

                    return newList;
            }

            var type = value.GetType();
            if (type.IsPrimitive || type.IsEnum || (type.IsValueType && type.Assembly == typeof(Object).Assembly))
            {
                return value;
            }

            if (depth >= 7)
            {
                return null;
            }

            // a [Serializable] class or struct: a boxed struct is already a copy; a class is made anew
            var copy = type.IsValueType ? value
                     : type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                         ? Activator.CreateInstance(type, true)
                         : RuntimeHelpers.GetUninitializedObject(type);
            CopyFields(value, copy, map, depth + 1);
            return copy;
        }

        private static FieldInfo[] SerializedFields(Type type)
        {
            lock (FieldCache)
            {
                if (FieldCache.TryGetValue(type, out var fields))
                {
                    return fields;
                }

                var list = new List<FieldInfo>();
                for (var t = type; t != null && t != typeof(Object) && t != typeof(object) && t != typeof(ValueType); t = t.BaseType)
                {
                    foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (!f.IsInitOnly && !f.IsDefined(typeof(NonSerializedAttribute), false) && (f.IsPublic || f.IsDefined(typeof(SerializeField), false))
                            && IsSerializable(f.FieldType))
                        {
                            list.Add(f);
                        }
                    }
                }

                return FieldCache[type] = list.ToArray();
            }
        }

        private static bool IsSerializable(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t))
            {
                return true;
            }

            if (t.IsArray)
            {
                var element = t.GetElementType();
                return t.GetArrayRank() == 1 && !element.IsArray && IsSerializable(element);
            }

            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var element = t.GetGenericArguments()[0];
                return !element.IsArray && IsSerializable(element);
            }

            if (t.IsValueType && t.Assembly == typeof(Object).Assembly)
            {
                return true;
            }

            return t.IsDefined(typeof(SerializableAttribute), false) && !t.IsAbstract && !t.IsInterface && !t.IsGenericType
                   && !typeof(Delegate).IsAssignableFrom(t) && t.Assembly != typeof(object).Assembly;
        }
    }
}
