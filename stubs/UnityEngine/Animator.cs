// Stand-in for UnityEngine.Animator (and the legacy Animation): no clips are played; parameters, triggers and the
// state asked for by Play/CrossFade are kept, and every call is recorded in Calls ("SetTrigger Jump", ...).
using System.Collections.Generic;

namespace UnityEngine
{
    public partial class RuntimeAnimatorController : Object { }

    public partial struct AnimatorStateInfo
    {
        internal string stateName;
        public float normalizedTime { get; internal set; }
        public float length { get; internal set; }
        public float speed { get; internal set; }
        public bool loop { get; internal set; }
        public int shortNameHash { get { return Animator.StringToHash(stateName ?? ""); } }
        public int fullPathHash { get { return shortNameHash; } }
        public bool IsName(string name) { return stateName == name || (stateName != null && stateName.EndsWith("." + name)); }
    }

    public partial class Animator : Behaviour
    {
        readonly Dictionary<string, object> parameters = new Dictionary<string, object>();
        readonly HashSet<string> triggers = new HashSet<string>();
        public readonly List<string> Calls = new List<string>();
        public string CurrentState { get; private set; }

        public float speed { get; set; } = 1f;
        public RuntimeAnimatorController runtimeAnimatorController { get; set; }
        public bool applyRootMotion { get; set; }
        /// <summary>
        /// Returns .NET's string hash here, which does not match the hashes Unity gives.
        /// </summary>
        public static int StringToHash(string name) { return name.GetHashCode(); }

        /// <summary>
        /// A trigger here stays set until ResetTrigger or Rebind; in Unity a transition that uses
        /// it clears it.
        /// </summary>
        public void SetTrigger(string name) { triggers.Add(name); Calls.Add("SetTrigger " + name); }
        public void ResetTrigger(string name) { triggers.Remove(name); Calls.Add("ResetTrigger " + name); }
        public bool IsTriggerSet(string name) { return triggers.Contains(name); }
        public void SetBool(string name, bool value) { parameters[name] = value; Calls.Add("SetBool " + name + " " + value); }
        public bool GetBool(string name) { object v; return parameters.TryGetValue(name, out v) && v is bool && (bool)v; }
        public void SetFloat(string name, float value) { parameters[name] = value; Calls.Add("SetFloat " + name + " " + value); }
        /// <summary>
        /// Sets the value at once and ignores dampTime and deltaTime; Unity moves it towards value
        /// over dampTime.
        /// </summary>
        public void SetFloat(string name, float value, float dampTime, float deltaTime) { SetFloat(name, value); }
        public float GetFloat(string name) { object v; return parameters.TryGetValue(name, out v) && v is float ? (float)v : 0f; }
        public void SetInteger(string name, int value) { parameters[name] = value; Calls.Add("SetInteger " + name + " " + value); }
        public int GetInteger(string name) { object v; return parameters.TryGetValue(name, out v) && v is int ? (int)v : 0; }
        public void Play(string stateName) { Play(stateName, -1, 0f); }
        public void Play(string stateName, int layer) { Play(stateName, layer, 0f); }
        public void Play(string stateName, int layer, float normalizedTime) { CurrentState = stateName; Calls.Add("Play " + stateName); }
        public void CrossFade(string stateName, float normalizedTransitionDuration) { CurrentState = stateName; Calls.Add("CrossFade " + stateName); }
        public void CrossFadeInFixedTime(string stateName, float fixedTransitionDuration) { CrossFade(stateName, fixedTransitionDuration); }
        /// <summary>
        /// The layer is ignored and normalizedTime stays 0, unlike Unity, where it grows as the
        /// state plays.
        /// </summary>
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) { return new AnimatorStateInfo { stateName = CurrentState, length = 1f, speed = speed }; }
        public void Rebind() { parameters.Clear(); triggers.Clear(); }
    }

    public sealed partial class Animation : Behaviour
    {
        public readonly List<string> Played = new List<string>();
        bool playing;
        public AnimationClip clip { get; set; }
        public bool isPlaying { get { return playing; } }
        public bool Play() { playing = true; Played.Add(clip != null ? clip.name : ""); return true; }
        public bool Play(string animation) { playing = true; Played.Add(animation); return true; }
        public void Stop() { playing = false; }
        public bool IsPlaying(string name) { return playing && Played.Count > 0 && Played[Played.Count - 1] == name; }
    }

    public sealed partial class AnimationClip : Object
    {
        public float length { get; set; } = 1f;
    }
}
