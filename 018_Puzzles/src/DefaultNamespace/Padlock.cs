/*
 * Plays two padlock effects with DOTween. Breaking scales the object uniformly to 1.5 and fades
 * its sprite out over explodeDuration. Appearing flashes the highlight white, then fades it out
 * over three seconds.
 */
using DG.Tweening;
using UnityEngine;

namespace DefaultNamespace
{
    public class Padlock : MonoBehaviour
    {
        [SerializeField] private SpriteRenderer spriteRenderer;
        [SerializeField] private SpriteRenderer highlight;
        [SerializeField] private AnimationCurve curve;
        [SerializeField] private float explodeDuration = 3f;
        [SerializeField] private float breakChargeDuration = 2f;
        
        private Tween tween;

        public void StartBreakAnimation()
        {
            tween?.Kill();
            tween = transform
                .DOScale(1.5f, explodeDuration);
            
            spriteRenderer.DOFade(0f, explodeDuration);
        }

        public void StartAppearAnimation()
        {
            // Resets the highlight to opaque white so the fade always starts fully visible.
            highlight.color = Color.white;
            tween?.Kill();
            tween = highlight.DOFade(0f, 3f);
        }
    }
}
