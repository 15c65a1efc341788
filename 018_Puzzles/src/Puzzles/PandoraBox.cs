/*
 * Keeps the document group hidden until the letters puzzle reports a correct evaluation. Each
 * evaluation plays either the success sound or the failure sound.
 */
using DefaultNamespace;
using UnityEngine;

namespace Puzzles
{
	public class PandoraBox : MonoBehaviour
	{
		[SerializeField] private LettersPuzzle puzzle;
		[SerializeField] private GameObject documentGroup;
		
		private void Awake()
		{
			puzzle.OnEvaluated += OnPuzzleEvaluated;
			
			documentGroup.SetActive(false);
		}

		private void OnPuzzleEvaluated(bool correct)
		{
			if (!correct)
			{
				AudioManager.instance.PlayNotAhaSound();
				return;
			}
			
			AudioManager.instance.PlayAhaSound();
			documentGroup.SetActive(true);
		}
	}
}
