/*
 * Starts closed, with the keypad visible and its puzzle piece and battery hidden. A wrong keypad
 * code only plays a failure sound. A correct code plays the success sound, hides the keypad,
 * reveals both items and swaps to the open sprite.
 */
using DefaultNamespace;
using UnityEngine;

namespace Puzzles
{
	public class Safe : MonoBehaviour
	{
		[SerializeField] private Keypad keypad;
		[SerializeField] private SpriteRenderer spriteRenderer;
		[SerializeField] private Sprite closed;
		[SerializeField] private Sprite open;
		[SerializeField] private GameObject keypadGroup;
		[SerializeField] private GameObject puzzlePiece;
		[SerializeField] private GameObject battery;
		
		private void Awake()
		{
			spriteRenderer.sprite = closed;
			keypadGroup.SetActive(true);
			puzzlePiece.SetActive(false);
			battery.SetActive(false);
			
			keypad.OnKeypadUpdated += OnKeypadUpdated;
		}

		private void OnKeypadUpdated(bool isCorrect)
		{
			if (!isCorrect)
			{
				AudioManager.instance.PlayNotAhaSound();
				return;
			}
			
			AudioManager.instance.PlayAhaSound();
			
			keypadGroup.SetActive(false);
			puzzlePiece.SetActive(true);
			battery.SetActive(true);
			spriteRenderer.sprite = open;
		}
	}
}
