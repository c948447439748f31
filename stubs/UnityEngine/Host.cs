// Stand-in for the Unity player loop (not a Unity API): the handle by which the player stand-in and the tests drive
// the engine: the scene registry, loading, frames on a simulated clock, coroutines, deferred actions and reports.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class Host
    {
        private static readonly List<GameObject> objects = new List<GameObject>();
        private static readonly List<Component> components = new List<Component>();
        private static readonly List<Coroutine> coroutines = new List<Coroutine>();
        private static readonly List<Action> later = new List<Action>();
        private static HashSet<KeyCode> pressedKeys = new HashSet<KeyCode>();
        private static HashSet<KeyCode> keysDown = new HashSet<KeyCode>();
        private static double fixedTimeOwed;
        private static bool inEndOfFrame;

        /// <summary>One line per thing a person would notice (sounds, music, URLs, service calls).</summary>
        public static event Action<string> Reported;

        /// <summary>Application.LoadLevel(name) calls it; the player builds the scene.</summary>
        public static Action<string> LevelLoader;

        /// <summary>Set by Application.Quit().</summary>
        public static bool QuitRequested;

        /// <summary>While true, components do not awake (a scene is being built and its fields set).</summary>
        public static bool Loading;

        /// <summary>Every live scene object (prefabs not included), in creation order.</summary>
        public static IReadOnlyList<GameObject> Objects => LiveObjects().Where(o => !o.IsAsset).ToList();

        public static void Report(string line) => Reported?.Invoke(line);

        /// <summary>Runs the action at the start of the next frame.</summary>
        public static void Later(Action action) => later.Add(action);

        public static void PressKey(KeyCode key) => pressedKeys.Add(key);

        /// <summary>Marks the object and its tree as an asset: never in the scene, never awoken or updated.</summary>
        public static void MakePrefab(GameObject go) => go.asset = true;

        /// <summary>Ends loading: Awake for every active component not awoken yet, in creation order.</summary>
        public static void FinishLoading()
        {
            Loading = false;
            foreach (var component in components.ToArray())
            {
                if (!component.destroyed && !component.awoken && component.gameObject.activeInHierarchy)
                {
                    Activate(component);
                }
            }
        }

        /// <summary>
        /// One frame of dt seconds: the clock, deferred actions, Start, Update, FixedUpdate with physics once per
        /// fixedDeltaTime of scaled time, coroutines, then the coroutines waiting for the end of the frame.
        /// </summary>
        public static void Frame(float dt)
        {
            Time.realTime += dt;
            Time.unscaledDelta = dt;
            // The frame time is used uncapped, so a 1 s frame at fixedDeltaTime 1/60 runs 60 fixed
            // steps below. Unity instead clamps Time.deltaTime to Time.maximumDeltaTime, which is
            // a third of a second by default.
            Time.delta = dt * Time.timeScale;
            Time.scaledTime += Time.delta;
            Time.frameCount++;
            keysDown = pressedKeys;
            pressedKeys = new HashSet<KeyCode>();

            var actions = later.ToArray();
            later.Clear();
            foreach (var action in actions)
            {
                Guard(action);
            }

            var snapshot = components.ToArray();
            foreach (var component in snapshot)
            {
                if (component is MonoBehaviour script && !script.started && IsLive(script))
                {
                    script.started = true;
                    if (Message(script, Script(script).Start) is IEnumerator routine)
                    {
                        script.StartCoroutine(routine);
                    }
                }
            }

            foreach (var component in snapshot)
            {
                if (!IsLive(component))
                {
                    continue;
                }

                if (component is MonoBehaviour script)
                {
                    if (script.started)
                    {
                        Message(script, Script(script).Update);
                    }
                }
                else
                {
                    Guard(component.EngineUpdate);
                }
            }

            // Here the fixed steps come after every Update of the frame, while Unity runs
            // FixedUpdate and physics before Update.
            fixedTimeOwed += Time.delta;
            while (Time.fixedDeltaTime > 0f && fixedTimeOwed >= Time.fixedDeltaTime - 1e-7)
            {
                fixedTimeOwed -= Time.fixedDeltaTime;
                Time.inFixedStep = true;
                foreach (var component in snapshot)
                {
                    if (component is MonoBehaviour script && script.started && IsLive(script))
                    {
                        Message(script, Script(script).FixedUpdate);
                    }
                }

                foreach (var component in snapshot)
                {
                    if (!(component is MonoBehaviour) && IsLive(component))
                    {
                        Guard(component.EngineFixedUpdate);
                    }
                }

                Time.inFixedStep = false;
            }

            // This loop has no LateUpdate pass between Update and the coroutines, unlike Unity,
            // which calls LateUpdate after every Update of the frame.
            foreach (var coroutine in coroutines.ToArray())
            {
                if (!coroutine.done && IsReady(coroutine))
                {
                    Step(coroutine);
                }
            }

            inEndOfFrame = true;
            foreach (var coroutine in coroutines.ToArray())
            {
                if (!coroutine.done && coroutine.endOfFrame && coroutine.resumeFrame <= Time.frameCount)
                {
                    Step(coroutine);
                }
            }

            inEndOfFrame = false;
            coroutines.RemoveAll(c => c.done);
            objects.RemoveAll(o => o.destroyed);
            components.RemoveAll(c => c.destroyed);
            keysDown.Clear();
        }

        /// <summary>Destroys every object and stops every coroutine (no messages); the clock goes on.</summary>
        public static void Clear()
        {
            foreach (var coroutine in coroutines)
            {
                coroutine.done = true;
            }

            foreach (var component in components)
            {
                component.destroyed = true;
            }

            foreach (var go in objects)
            {
                go.destroyed = true;
            }

            coroutines.Clear();
            components.Clear();
            objects.Clear();
        }

        /// <summary>Clear() and a fresh process: clock, frame count, time scale, deferred actions, keys, sound volume.</summary>
        public static void Reset()
        {
            Clear();
            Time.realTime = 0;
            Time.scaledTime = 0;
            Time.delta = 0f;
            Time.unscaledDelta = 0f;
            Time.frameCount = 0;
            Time.timeScale = 1f;
            Time.fixedDeltaTime = 1f / 60f;
            fixedTimeOwed = 0;
            later.Clear();
            pressedKeys.Clear();
            keysDown.Clear();
            QuitRequested = false;
            Loading = false;
            NGUITools.soundVolume = 1f;
        }

        internal static bool IsKeyDown(KeyCode key) => keysDown.Contains(key);

        internal static void Register(GameObject go) => objects.Add(go);

        internal static void Register(Component component) => components.Add(component);

        internal static IEnumerable<GameObject> LiveObjects() => objects.Where(o => !o.destroyed).ToList();

        private static bool IsLive(Component c) => !c.destroyed && c.awoken && c.IsEnabled && c.gameObject.activeInHierarchy;

        // ---- activation ----

        /// <summary>A component becomes active: Awake the first time (not while loading), then the engine's enable hook.</summary>
        internal static void Activate(Component component)
        {
            if (component.destroyed)
            {
                return;
            }

            if (!component.awoken)
            {
                if (Loading)
                {
                    return;
                }

                component.awoken = true;
                Guard(component.EngineAwake);
            }

            if (!component.destroyed && component.IsEnabled && component.gameObject.activeInHierarchy)
            {
                Guard(component.EngineEnable);
            }
        }

        /// <summary>
        /// Deactivation here only stops a script's coroutines and runs no disable hook, unlike
        /// Unity, which calls OnDisable on each enabled script when its object becomes inactive.
        /// </summary>
        private static void Deactivate(Component component) => (component as MonoBehaviour)?.StopAllCoroutines();

        /// <summary>Called after a change of active flag or parent: activates or deactivates the tree when that changed.</summary>
        internal static void HierarchyChanged(GameObject go, bool wasActive)
        {
            if (go.activeInHierarchy != wasActive)
            {
                Transition(go, !wasActive);
            }
        }

        internal static void Transition(GameObject root, bool active)
        {
            var list = new List<Component>();
            CollectActive(root.transform, list);
            foreach (var component in list)
            {
                if (!active)
                {
                    Deactivate(component);
                }
                else if (component.gameObject.activeInHierarchy)
                {
                    Activate(component);
                }
            }
        }

        private static void CollectActive(Transform t, List<Component> list)
        {
            list.AddRange(t.gameObject.components);
            foreach (var child in t.children)
            {
                if (child.gameObject.activeSelfFlag)
                {
                    CollectActive(child, list);
                }
            }
        }

        // ---- messages ----

        internal static ScriptInfo Script(MonoBehaviour script) => script.script ??= ScriptInfo.For(script.GetType());

        /// <summary>Calls a script's method; an exception is printed with its stack and the game goes on.</summary>
        internal static object Message(MonoBehaviour script, MethodInfo method, object[] args = null)
        {
            if (method == null)
            {
                return null;
            }

            try
            {
                return method.Invoke(script, BindingFlags.DoNotWrapExceptions, null, args, null);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                return null;
            }
        }

        internal static void Guard(Action action)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        /// <summary>Calls the method on every MonoBehaviour of an active object, in component order (as Unity does).</summary>
        internal static void SendMessage(GameObject go, string methodName, bool hasValue, object value)
        {
            if (!go.activeInHierarchy)
            {
                return;
            }

            foreach (var component in go.components.ToArray())
            {
                if (!(component is MonoBehaviour script) || component.destroyed)
                {
                    continue;
                }

                var method = ScriptInfo.Receiver(script.GetType(), methodName, hasValue, value);
                // Scripts without the method are skipped, and nothing is logged even when no
                // script on the object has it. Unity's SendMessage without options requires a
                // receiver and logs an error in that case.
                if (method == null)
                {
                    continue;
                }

                var parameters = method.GetParameters();
                if (parameters.Length == 0)
                {
                    Message(script, method);
                }
                else
                {
                    var type = parameters[0].ParameterType;
                    Message(script, method, new[] { hasValue ? value : type.IsValueType ? Activator.CreateInstance(type) : null });
                }
            }
        }

        // ---- coroutines ----

        internal static void StartCoroutine(Coroutine coroutine)
        {
            coroutines.Add(coroutine);
            Step(coroutine);
        }

        internal static void Finish(Coroutine coroutine)
        {
            coroutine.done = true;
            coroutine.owner.running.Remove(coroutine);
        }

        private static bool IsReady(Coroutine coroutine)
        {
            if (coroutine.endOfFrame)
            {
                return false;
            }

            return Time.frameCount >= coroutine.resumeFrame && Time.scaledTime >= coroutine.resumeTime - 1e-6;
        }

        /// <summary>Runs the coroutine up to its next yield.</summary>
        private static void Step(Coroutine coroutine)
        {
            bool more;
            try
            {
                more = coroutine.routine.MoveNext();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                Finish(coroutine);
                return;
            }

            if (coroutine.done)
            {
                return;
            }

            if (!more)
            {
                Finish(coroutine);
                return;
            }

            coroutine.resumeFrame = Time.frameCount + 1;
            coroutine.resumeTime = 0;
            coroutine.endOfFrame = false;
            // Any other yielded value waits exactly one frame, a yielded Coroutine included,
            // unlike Unity, where yielding a Coroutine waits until that coroutine ends.
            switch (coroutine.routine.Current)
            {
                case WaitForSeconds wait:
                    coroutine.resumeTime = Time.scaledTime + wait.seconds;
                    break;
                case WaitForEndOfFrame _:
                    coroutine.endOfFrame = true;
                    coroutine.resumeFrame = inEndOfFrame ? Time.frameCount + 1 : Time.frameCount;
                    break;
            }
        }
    }

    /// <summary>A script type's message methods, found once (any access, declared on the type or a base script).</summary>
    internal sealed class ScriptInfo
    {
        private static readonly Dictionary<Type, ScriptInfo> Cache = new Dictionary<Type, ScriptInfo>();
        private static readonly Dictionary<(Type, string), MethodInfo[]> Receivers = new Dictionary<(Type, string), MethodInfo[]>();

        public MethodInfo Awake, Start, Update, FixedUpdate;

        public static ScriptInfo For(Type type)
        {
            if (!Cache.TryGetValue(type, out var info))
            {
                Cache[type] = info = new ScriptInfo
                    {
                        Awake = Find(type, "Awake"),
                        Start = Find(type, "Start"),
                        Update = Find(type, "Update"),
                        FixedUpdate = Find(type, "FixedUpdate")
                    };
            }

            return info;
        }

        /// <summary>The method a message reaches: with a value, one taking it (else one without parameters); without, the reverse.</summary>
        public static MethodInfo Receiver(Type type, string name, bool hasValue, object value)
        {
            if (!Receivers.TryGetValue((type, name), out var methods))
            {
                var list = new List<MethodInfo>();
                for (var t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                {
                    list.AddRange(t.GetMethods(Flags).Where(m => m.Name == name && m.GetParameters().Length <= 1 && !m.ContainsGenericParameters));
                }

                Receivers[(type, name)] = methods = list.ToArray();
            }

            bool Takes(MethodInfo m)
            {
                var p = m.GetParameters();
                return p.Length == 1 && (value == null ? !p[0].ParameterType.IsValueType : p[0].ParameterType.IsInstanceOfType(value));
            }

            return hasValue
                       ? methods.FirstOrDefault(Takes) ?? methods.FirstOrDefault(m => m.GetParameters().Length == 0)
                       : methods.FirstOrDefault(m => m.GetParameters().Length == 0) ?? methods.FirstOrDefault();
        }

        private const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        private static MethodInfo Find(Type type, string name)
        {
            for (var t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                var method = t.GetMethod(name, Flags, null, Type.EmptyTypes, null);
                if (method != null)
                {
                    return method;
                }
            }

            return null;
        }
    }
}
