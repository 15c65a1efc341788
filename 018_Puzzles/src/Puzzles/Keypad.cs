/*
 * Collects digits from its buttons into a rolling display of at most maxNumber characters. After
 * each accepted press, it tells subscribers whether the display matches code, ignoring case.
 */
using System;
using TMPro;
using UnityEngine;

namespace Puzzles
{
	public class Keypad : MonoBehaviour
	{
		[SerializeField] private string code;
		[SerializeField] private int maxNumber = 4;
		[SerializeField] private TextMeshPro numberText;
		[SerializeField] private KeypadButtons[] buttons;

		private bool canInput = true;

		public event Action<bool> OnKeypadUpdated;
		
		private void Awake()
		{
			foreach (var btn in buttons)
				btn.OnClicked += OnButtonClicked;
		}

		public void SetButtonsAlpha(float alpha)
		{
			foreach (var btn in buttons)
			{
				var c = btn.SpriteRenderer.color;
				c.a = alpha;
				btn.SpriteRenderer.color = c;
			}
		}

		/// <summary>
		/// While this is false, button presses are ignored and no event fires.
		/// </summary>
		public void SetCanInput(bool on) => canInput = on;

		private void OnButtonClicked(int number)
		{
			if (!canInput)
				return;
			
			// Keep only the last maxNumber digits
			if (numberText.text.Length >= maxNumber)
				numberText.text = numberText.text.Remove(0, 1);
			
			// With maxNumber 4, a display of 1234 followed by a press of 5 drops the 1 and shows
			// 2345.
			numberText.text += number.ToString();
			
			Debug.Log($"NUMBER {number}, now code is {numberText.text}");
			
			OnKeypadUpdated?.Invoke(numberText.text.Equals(code, StringComparison.InvariantCultureIgnoreCase));
		}
	}
}
