// Stand-in for UnityEngine.MonoBehaviour and its scheduling: the Awake/OnEnable/Start/OnDisable/OnDestroy messages
// (private methods too), coroutines (yield null, WaitForSeconds, WaitForSecondsRealtime, WaitUntil, WaitWhile,
// nested IEnumerator, Coroutine) and Invoke/InvokeRepeating; the host steps them each frame (Host.Step).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public partial class MonoBehaviour : Behaviour
    {
        internal bool awoken, enabledNotified, started;
        readonly List<Coroutine> routines = new List<Coroutine>();
        readonly List<Invocation> invokes = new List<Invocation>();

        class Invocation { public string method; public float at; public float repeat; }

        public bool useGUILayout { get; set; } = true;
        public bool runInEditMode { get; set; }

        internal void Call(string message)
        {
            if (!destroyed) Host.Invoke(this, message, null, false);
        }

        internal override void Arrive()
        {
            if (destroyed || go == null || !go.registered || !go.activeInHierarchy) return;
            if (!awoken)
            {
                awoken = true;
                Host.Behaviours.Add(this);
                Call("Awake");
            }
            if (enabledFlag && !enabledNotified && !destroyed && go.activeInHierarchy)
            {
                enabledNotified = true;
                Call("OnEnable");
            }
        }

        // Deactivating the object stops its coroutines (disabling the behaviour does not); Invokes go on until destroyed.
        internal override void Deactivated()
        {
            if (enabledNotified) { enabledNotified = false; Call("OnDisable"); }
            if (!go.activeInHierarchy) StopAllCoroutines();
        }

        internal override void Destroyed()
        {
            if (destroyed) return;
            if (awoken) Call("OnDestroy");
            StopAllCoroutines();
            CancelInvoke();
            base.Destroyed();
            Host.Behaviours.Remove(this);
        }

        // Invoke
        public void Invoke(string methodName, float time) { invokes.Add(new Invocation { method = methodName, at = Time.time + time, repeat = -1 }); }
        public void InvokeRepeating(string methodName, float time, float repeatRate) { invokes.Add(new Invocation { method = methodName, at = Time.time + time, repeat = repeatRate }); }
        public void CancelInvoke() { invokes.Clear(); }
        public void CancelInvoke(string methodName) { invokes.RemoveAll(i => i.method == methodName); }
        public bool IsInvoking() { return invokes.Count > 0; }
        public bool IsInvoking(string methodName) { return invokes.Any(i => i.method == methodName); }

        internal void RunInvokes()
        {
            foreach (var inv in invokes.ToArray())
            {
                if (destroyed) return;
                if (!invokes.Contains(inv) || inv.at > Time.time + 1e-5f) continue;
                if (inv.repeat > 0) inv.at += inv.repeat; else invokes.Remove(inv);
                Call(inv.method);
            }
        }

        // Coroutines
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            if (go == null || !go.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
                return null;
            }
            var co = new Coroutine(routine, this);
            routines.Add(co);
            co.Advance();
            if (co.done) routines.Remove(co);
            return co;
        }

        public Coroutine StartCoroutine(string methodName) { return StartCoroutine(methodName, null); }
        public Coroutine StartCoroutine(string methodName, object value)
        {
            foreach (var m in Host.Methods(GetType(), methodName))
            {
                if (m.ReturnType != typeof(IEnumerator)) continue;
                var ps = m.GetParameters();
                var routine = (IEnumerator)m.Invoke(this, ps.Length == 0 ? new object[0] : new[] { value });
                var co = StartCoroutine(routine);
                if (co != null) co.methodName = methodName;
                return co;
            }
            Debug.LogError("Coroutine '" + methodName + "' couldn't be started!");
            return null;
        }

        public void StopCoroutine(Coroutine routine) { if (routine != null) { routine.done = true; routines.Remove(routine); } }
        public void StopCoroutine(IEnumerator routine)
        {
            foreach (var co in routines.Where(c => c.root == routine).ToArray()) StopCoroutine(co);
        }
        public void StopCoroutine(string methodName)
        {
            foreach (var co in routines.Where(c => c.methodName == methodName).ToArray()) StopCoroutine(co);
        }
        public void StopAllCoroutines()
        {
            foreach (var co in routines) co.done = true;
            routines.Clear();
        }

        internal void RunCoroutines()
        {
            foreach (var co in routines.ToArray())
            {
                if (destroyed || go == null || !go.activeInHierarchy) return;
                if (co.done || !routines.Contains(co)) continue;
                if (co.Ready()) co.Advance();
                if (co.done) routines.Remove(co);
            }
        }

        public static void print(object message) { Debug.Log(message); }
    }

    public partial class YieldInstruction { }

    public sealed partial class Coroutine : YieldInstruction
    {
        internal readonly IEnumerator root;
        internal readonly MonoBehaviour owner;
        internal string methodName;
        internal bool done;
        readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        object waitingOn;
        float resumeAt;
        int startFrame;

        internal Coroutine(IEnumerator routine, MonoBehaviour owner)
        {
            root = routine;
            this.owner = owner;
            stack.Push(routine);
        }

        internal bool Ready()
        {
            var w = waitingOn;
            if (w == null) return Time.frameCount > startFrame;
            if (w is WaitForSeconds) return Time.time + 1e-5f >= resumeAt;
            if (w is CustomYieldInstruction) return !((CustomYieldInstruction)w).keepWaiting;
            if (w is Coroutine) return ((Coroutine)w).done;
            if (w is AsyncOperation) return ((AsyncOperation)w).isDone;
            // WaitForEndOfFrame, WaitForFixedUpdate and any other yielded value resume at the next
            // frame's step here, while Unity resumes WaitForEndOfFrame at the end of the same
            // frame and WaitForFixedUpdate after the next physics step.
            return Time.frameCount > startFrame;
        }

        // Runs the routine up to its next yield; nested routines run inside it as the engine does.
        internal void Advance()
        {
            while (!done)
            {
                if (stack.Count == 0) { done = true; return; }
                var top = stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); done = true; return; }
                if (done) return;
                if (!more) { stack.Pop(); continue; }
                var y = top.Current;
                var nested = y as IEnumerator;
                if (nested != null) { stack.Push(nested); continue; }
                waitingOn = y;
                startFrame = Time.frameCount;
                if (y is WaitForSeconds) resumeAt = Time.time + ((WaitForSeconds)y).m_Seconds;
                
                if (y is Coroutine && ((Coroutine)y).done) continue;
                return;
            }
        }
    }

    public sealed partial class WaitForSeconds : YieldInstruction
    {
        internal float m_Seconds;
        public WaitForSeconds(float seconds) { m_Seconds = seconds; }
    }

    public sealed partial class WaitForEndOfFrame : YieldInstruction { }
    public sealed partial class WaitForFixedUpdate : YieldInstruction { }

    public abstract partial class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current { get { return null; } }
        public bool MoveNext() { return keepWaiting; }
        public virtual void Reset() { }
    }

    public partial class WaitForSecondsRealtime : CustomYieldInstruction
    {
        float until = -1f;
        public float waitTime { get; set; }
        public WaitForSecondsRealtime(float time) { waitTime = time; }
        public override bool keepWaiting
        {
            get
            {
                if (until < 0f) until = Time.unscaledTime + waitTime;
                if (Time.unscaledTime + 1e-5f < until) return true;
                until = -1f;
                return false;
            }
        }
    }

    public sealed partial class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> predicate;
        public WaitUntil(Func<bool> predicate) { this.predicate = predicate; }
        public override bool keepWaiting { get { return !predicate(); } }
    }

    public sealed partial class WaitWhile : CustomYieldInstruction
    {
        readonly Func<bool> predicate;
        public WaitWhile(Func<bool> predicate) { this.predicate = predicate; }
        public override bool keepWaiting { get { return predicate(); } }
    }

    public partial class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; internal set; } = true;
        /// <summary>
        /// progress here jumps from 0 to 1 together with isDone, while Unity reports the fraction
        /// loaded and holds at 0.9 while allowSceneActivation is false; this class never reads
        /// allowSceneActivation.
        /// </summary>
        public float progress { get { return isDone ? 1f : 0f; } }
        public bool allowSceneActivation { get; set; } = true;
        public int priority { get; set; }
        /// <summary>
        /// A handler added after Complete has run is never called here; Unity calls a handler added
        /// to an already finished operation at once.
        /// </summary>
        public event Action<AsyncOperation> completed;
        internal void Complete() { isDone = true; completed?.Invoke(this); }
    }
}
