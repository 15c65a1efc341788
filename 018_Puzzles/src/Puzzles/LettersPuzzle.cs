/*
 * Runs a letter-wheel combination lock. Each text slot shows the letter at its own index, and the
 * up and down buttons step that index with wraparound. The joined letters are compared to
 * solution, ignoring case. Every evaluation raises OnEvaluated, while OnSolved fires once, after
 * which clicks and evaluations are ignored until Reset.
 */
using System;
using TMPro;
using UnityEngine;

namespace Puzzles
{
	public class LettersPuzzle : MonoBehaviour
	{
		[SerializeField] private string letters = "abcdefghijklmnopqrstuvwxyz";
		[SerializeField] private string solution = "codexi";
		[SerializeField] private LettersPuzzleButton[] buttons;
		[SerializeField] private TextMeshPro[] texts;
		[SerializeField] private bool evaluateOnChange = true;
		
		/// <summary>
		/// Holds one index into letters per text slot; a button's Index must be below texts.Length.
		/// </summary>
		private int[] indexes;
		private bool isSolved;
		
		public event Action<bool> OnEvaluated;
		public event Action OnSolved;
		
		public bool IsSolved => isSolved;

		private void Awake()
		{
			// Initialize all indices to 0
			indexes = new int[texts.Length];
			for (int i = 0; i < indexes.Length; i++)
				indexes[i] = 0;

			// Connect button events
			foreach (var btn in buttons)
				btn.OnClicked += OnClick;
			
			UpdateDisplay();
		}

		private void OnDestroy()
		{
			foreach (var btn in buttons)
				btn.OnClicked -= OnClick;
		}

		private void OnClick(LettersPuzzleButton btn)
		{
			if (isSolved) return;
			
			// Update index based on button direction
			indexes[btn.Index] += btn.IsUp ? 1 : -1;
			
			// Wrap around at boundaries
			if (indexes[btn.Index] >= letters.Length)
				indexes[btn.Index] = 0;
			
			// With 26 letters, stepping down from 0 gives -1, which wraps to 25, and stepping up
			// from 25 wraps to 0.
			if (indexes[btn.Index] < 0)
				indexes[btn.Index] = letters.Length - 1;
			
			UpdateDisplay();
			
			if (evaluateOnChange)
				Evaluate();
		}

		private void UpdateDisplay()
		{
			// Simply update the text displays
			for (int i = 0; i < indexes.Length; i++)
			{
				texts[i].text = letters[indexes[i]].ToString();
			}
		}

		public void Evaluate()
		{
			if (isSolved) return;
			
			string currentCombination = GetCurrentCombination();
			bool isCorrect = string.Equals(currentCombination, solution, StringComparison.OrdinalIgnoreCase);
			
			OnEvaluated?.Invoke(isCorrect);
			
			if (isCorrect)
			{
				isSolved = true;
				OnSolved?.Invoke();
			}
		}

		public string GetCurrentCombination()
		{
			char[] chars = new char[indexes.Length];
			for (int i = 0; i < indexes.Length; i++)
			{ 
				chars[i] = letters[indexes[i]];
			}
			return new string(chars);
		}

		public void SetSolution(string newSolution)
		{
			solution = newSolution.ToLower();
		}

		public void Reset()
		{
			// Clears the solved state so clicks work again; nothing is evaluated until the next
			// click or Evaluate call.
			isSolved = false;
			for (int i = 0; i < indexes.Length; i++)
				indexes[i] = 0;
			
			UpdateDisplay();
		}
	}
}
