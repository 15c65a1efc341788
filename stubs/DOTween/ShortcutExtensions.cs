// Stand-in for DOTween's shortcut extensions (DG.Tweening): the DO... methods the game scripts call on transforms and
// sprite renderers, and SetEase.
using UnityEngine;

namespace DG.Tweening
{
    public static class ShortcutExtensions
    {
        public static Tweener DOScale(this Transform target, float endValue, float duration)
        {
            Vector3 from = target.localScale, to = Vector3.one * endValue;
            return new Tweener(target, duration, (t, p) => target.localScale = Vector3.LerpUnclamped(from, to, t));
        }

        public static Tweener DOLocalRotateQuaternion(this Transform target, Quaternion endValue, float duration)
        {
            Quaternion from = target.localRotation;
            return new Tweener(target, duration, (t, p) => target.localRotation = Quaternion.Slerp(from, endValue, t));
        }

        public static Tweener DOFade(this SpriteRenderer target, float endValue, float duration)
        {
            float from = target.color.a;
            return new Tweener(target, duration, (t, p) =>
            {
                var c = target.color;
                c.a = Mathf.LerpUnclamped(from, endValue, t);
                target.color = c;
            });
        }

        /// <summary>
        /// Moves the target to a new random offset of up to strength, vibrato times a second, around the position it had
        /// when the shake began; with fadeOut the offsets shrink as the eased progress nears 1; at the end it is back at the
        /// start.
        /// </summary>
        public static Tweener DOShakePosition(this Transform target, float duration, float strength = 1f, int vibrato = 10,
            float randomness = 90f, bool snapping = false, bool fadeOut = true)
        {
            Vector3 start = target.localPosition;
            int lastShake = -1;
            Vector3 offset = Vector3.zero;
            return new Tweener(target, duration, (t, p) =>
            {
                if (p >= 1f) { target.localPosition = start; return; }
                int shake = Mathf.FloorToInt(p * duration * vibrato);
                if (shake != lastShake)
                {
                    lastShake = shake;
                    float s = strength * (fadeOut ? 1f - t : 1f);
                    offset = Random.insideUnitSphere * s;
                    if (snapping) offset = new Vector3(Mathf.Round(offset.x), Mathf.Round(offset.y), Mathf.Round(offset.z));
                }
                target.localPosition = start + offset;
            });
        }

        public static T SetEase<T>(this T tween, AnimationCurve curve) where T : Tween
        {
            tween.ease = curve;
            return tween;
        }
    }
}
