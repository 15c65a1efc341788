// Stand-in for DOTween's Tweener (DG.Tweening): a tween between a start value read when it is created and an end value.
using System;
using UnityEngine;
using Object = UnityEngine.Object;

namespace DG.Tweening
{
    public class Tweener : Tween
    {
        readonly Action<float, float> apply;

        internal Tweener(Object target, float duration, Action<float, float> apply) : base(target, duration)
        {
            this.apply = apply;
        }

        protected override void Apply(float t, float p) => apply(t, p);
    }
}
