// Stand-in for the engine's player loop (the host that runs scripts). No rendering, sound or physics.
//
// Host API (not part of the engine's API; a program or test drives the stand-in through it):
//   Host.Step(int frames = 1)        runs frames: Time advances by Host.FrameTime (deltaTime = FrameTime * timeScale);
//                                    Start once, then FixedUpdate (when timeScale > 0), Update, Invokes, coroutines,
//                                    LateUpdate on active and enabled behaviours (Invokes also on inactive or disabled
//                                    ones, coroutines also on disabled ones); then Destroy()ed objects go; then
//                                    the keys/buttons pressed or released for this frame are cleared.
//   Host.StepSeconds(float seconds)  steps as many frames as cover the given unscaled time.
//   Host.Reset()                     drops every object, scene, input, PlayerPrefs, log, time: a fresh process.
//   Host.Send(go, "OnTriggerEnter2D", arg)  sends a message to every component of go (same as go.SendMessage):
//                                    collisions and triggers are sent this way by the caller.
//   Host.SetBuildScenes("Menu", "Level1", ...)  the build list that SceneManager.LoadScene loads by name or index.
//   Host.Logs                        every Debug.Log* line ("Log: ...", "Warning: ...", "Error: ..."); Host.EchoLogs
//                                    prints them to the console too (default true).
//   Input.SetKey(KeyCode, bool), Input.SetButton(name, bool), Input.SetAxis(name, value), Input.SetMouseButton(i,bool),
//   Input.mousePosition = ...        input state for the next frames; Down/Up flags last one frame.
//   Application.QuitCalled           set by Application.Quit().
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static partial class Host
    {
        public static float FrameTime = 0.02f;
        public static bool EchoLogs = true;
        public static readonly List<string> Logs = new List<string>();

        internal static readonly List<GameObject> Objects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> Behaviours = new List<MonoBehaviour>();
        internal static readonly List<KeyValuePair<Object, float>> PendingDestroy = new List<KeyValuePair<Object, float>>();
        internal static bool InFrame;

        public static event Action OnReset;

        public static void Send(GameObject target, string message, object arg = null)
        {
            target.SendMessage(message, arg, SendMessageOptions.DontRequireReceiver);
        }

        public static void SetBuildScenes(params string[] names)
        {
            SceneManagement.SceneManager.SetBuildScenes(names);
        }

        public static void StepSeconds(float seconds)
        {
            Step(Mathf.Max(1, Mathf.CeilToInt(seconds / FrameTime - 1e-4f)));
        }

        public static void Step(int frames = 1)
        {
            for (int i = 0; i < frames; i++) Frame();
        }

        static IEnumerable<MonoBehaviour> Live()
        {
            foreach (var b in Behaviours.ToArray())
                if (!b.destroyed && b.isActiveAndEnabled) yield return b;
        }

        static void Frame()
        {
            InFrame = true;
            try
            {
                Time.Advance(FrameTime);
                foreach (var b in Live())
                    if (!b.started) { b.started = true; b.Call("Start"); }
                if (Time.timeScale > 0)
                    foreach (var b in Live()) if (b.started) b.Call("FixedUpdate");
                foreach (var b in Live()) if (b.started) b.Call("Update");
                foreach (var b in Behaviours.ToArray()) if (!b.destroyed) b.RunInvokes();
                foreach (var b in Behaviours.ToArray()) if (!b.destroyed) b.RunCoroutines();
                foreach (var b in Live()) if (b.started) b.Call("LateUpdate");
            }
            finally
            {
                InFrame = false;
            }
            FlushDestroy(false);
            Input.EndFrame();
        }

        internal static void FlushDestroy(bool all)
        {
            foreach (var p in PendingDestroy.ToArray())
            {
                if (all || p.Value <= Time.time + 1e-5f)
                {
                    PendingDestroy.Remove(p);
                    Object.DestroyNow(p.Key);
                }
            }
        }

        public static void Reset()
        {
            foreach (var go in Objects.ToArray())
            {
                go.destroyed = true;
                foreach (var c in go.components) c.destroyed = true;
            }
            Objects.Clear();
            Behaviours.Clear();
            PendingDestroy.Clear();
            Logs.Clear();
            Time.ResetClock();
            Input.ResetState();
            PlayerPrefs.DeleteAll();
            SceneManagement.SceneManager.ResetScenes();
            Application.QuitCalled = false;
            AudioListener.volume = 1f;
            AudioSource.OneShots.Clear();
            GUI.Log.Clear();
            EventSystems.EventSystem.current = null;
            OnReset?.Invoke();
        }

        internal static void Log(string kind, object message)
        {
            string line = kind + ": " + (message == null ? "Null" : message.ToString());
            Logs.Add(line);
            if (EchoLogs) Console.WriteLine(line);
        }

        // Message lookup: a method by name on the component's class or its bases, any access level.
        static readonly Dictionary<string, MethodInfo[]> methodCache = new Dictionary<string, MethodInfo[]>();

        internal static MethodInfo[] Methods(Type type, string name)
        {
            string key = type.AssemblyQualifiedName + "::" + name;
            MethodInfo[] found;
            if (!methodCache.TryGetValue(key, out found))
            {
                var list = new List<MethodInfo>();
                for (var t = type; t != null && t != typeof(object); t = t.BaseType)
                    list.AddRange(t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .Where(m => m.Name == name && !m.IsGenericMethodDefinition));
                found = list.ToArray();
                methodCache[key] = found;
            }
            return found;
        }

        internal static bool Invoke(object target, string name, object arg, bool hasArg)
        {
            foreach (var m in Methods(target.GetType(), name))
            {
                var ps = m.GetParameters();
                object[] args;
                if (ps.Length == 0) args = new object[0];
                else if (ps.Length == 1 && hasArg && (arg == null ? !ps[0].ParameterType.IsValueType : ps[0].ParameterType.IsInstanceOfType(arg))) args = new[] { arg };
                else continue;
                try
                {
                    object result = m.Invoke(target, args);
                    var routine = result as System.Collections.IEnumerator;
                    var mb = target as MonoBehaviour;
                    if (routine != null && mb != null && m.ReturnType == typeof(System.Collections.IEnumerator))
                        mb.StartCoroutine(routine);
                }
                catch (TargetInvocationException e)
                {
                    Debug.LogException(e.InnerException);
                }
                return true;
            }
            return false;
        }
    }
}
