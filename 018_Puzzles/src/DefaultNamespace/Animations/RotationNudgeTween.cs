/*
 * Snaps the target to a random local rotation of up to plus or minus strength degrees on each
 * axis. It then tweens the rotation back to identity over duration, using the ease curve.
 */
using DG.Tweening;
using UnityEngine;

namespace DefaultNamespace.Animations
{
	public class RotationNudgeTween : MonoBehaviour
	{
		[SerializeField] private Transform target;
		[SerializeField] private float strength = 15f;
		[SerializeField] private float duration = 0.3f;
		[SerializeField] private AnimationCurve ease;

        private Tween tween;
		
		public void StartAnimation()
		{
			// Stops any earlier nudge first, so two tweens never drive the rotation at once.
			tween?.Kill();
			
			float randX = Random.Range(-strength, strength);
			float randY = Random.Range(-strength, strength);
			float randZ = Random.Range(-strength, strength);

			// Set an instant jump to a random rotation
			target.localRotation = Quaternion.Euler(randX, randY, randZ);
			
			tween = target.DOLocalRotateQuaternion(Quaternion.identity, duration).SetEase(ease);
		}
		
		private void OnDestroy()
		{
			tween?.Kill();
		}
	}
}
