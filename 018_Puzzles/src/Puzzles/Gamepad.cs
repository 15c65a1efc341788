/*
 * On every keypad entry, nudges the rotation and shows the note only while the entered code
 * matches.
 */
using DefaultNamespace.Animations;
using UnityEngine;

namespace Puzzles
{
	public class Gamepad : MonoBehaviour
	{
		[SerializeField] private Keypad keypad;
		[SerializeField] private GameObject noteObject;
		[SerializeField] private RotationNudgeTween rotTween;
		
		private void Awake()
		{
			keypad.OnKeypadUpdated += OnKeyUpdated;
		}

		private void OnKeyUpdated(bool isCorrect)
		{
			rotTween.StartAnimation();
			noteObject.SetActive(isCorrect);
		}
	}
}
