// Stand-in for DOTween's Tween (DG.Tweening): a value animated over a duration, advanced each frame by TweenRunner,
// shaped by an optional AnimationCurve (SetEase), stopped by Kill.
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;

namespace DG.Tweening
{
    public abstract class Tween
    {
        internal static readonly List<Tween> Running = new List<Tween>();

        internal readonly Object target;
        internal readonly float duration;
        internal float elapsed;
        internal AnimationCurve ease;

        public bool IsActive() => Running.Contains(this);

        protected Tween(Object target, float duration)
        {
            this.target = target;
            this.duration = duration;
            TweenRunner.Ensure();
            Running.Add(this);
        }

        /// <summary>Stops the tween where it is; with complete it first jumps to the end value.</summary>
        public void Kill(bool complete = false)
        {
            if (complete && target != null) Apply(1f, 1f);
            Running.Remove(this);
        }

        internal void Step(float dt)
        {
            if (target == null) { Running.Remove(this); return; }
            elapsed += dt;
            float p = duration <= 0f ? 1f : Mathf.Clamp01(elapsed / duration);
            Apply(ease != null ? ease.Evaluate(p) : p, p);
            if (p >= 1f) Running.Remove(this);
        }

        /// <summary>Sets the animated value for the eased progress t; p is the plain share of the duration gone.</summary>
        protected abstract void Apply(float t, float p);
    }
}
