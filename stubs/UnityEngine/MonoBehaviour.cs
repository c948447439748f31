// Stand-in for UnityEngine.MonoBehaviour and coroutines (Unity engine): scripts get Awake, Start (or an IEnumerator
// Start), Update and FixedUpdate as messages to methods of any access (see Host.Frame); coroutines
// yield null, WaitForSeconds (scaled time) or WaitForEndOfFrame (see Host.Frame).
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction
    {
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour owner;
        internal readonly IEnumerator routine;
        internal bool done;

        // what it waits for: a frame (null and WaitForSeconds), a time (WaitForSeconds), the end of a frame
        internal int resumeFrame;
        internal double resumeTime;
        internal bool endOfFrame;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            this.routine = routine;
        }
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool started;

        internal ScriptInfo script;

        internal readonly List<Coroutine> running = new List<Coroutine>();

        /// <summary>Runs the routine at once up to its first yield; null (and an error logged) on an inactive object.</summary>
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null)
            {
                Debug.LogError("StartCoroutine: routine is null");
                return null;
            }

            if (this.destroyed || !this.gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + this.name + "' is inactive!");
                return null;
            }

            var coroutine = new Coroutine(this, routine);
            this.running.Add(coroutine);
            Host.StartCoroutine(coroutine);
            return coroutine;
        }

        public void StopAllCoroutines()
        {
            foreach (var coroutine in this.running.ToArray())
            {
                Host.Finish(coroutine);
            }
        }

        internal override void EngineAwake() => Host.Message(this, Host.Script(this).Awake);
    }
}
