/*
 * Starts closed, with the keypad visible and every item in safeContents hidden. A wrong keypad
 * code only plays a failure sound. A correct code plays the success sound, hides the keypad, shows
 * every content and swaps to the open sprite.
 */
using DefaultNamespace;
using UnityEngine;

namespace Puzzles
{
	public class SecondSafe : MonoBehaviour
	{
		[SerializeField] private Keypad keypad;
		[SerializeField] private SpriteRenderer spriteRenderer;
		[SerializeField] private Sprite closed;
		[SerializeField] private Sprite open;
		[SerializeField] private GameObject keypadGroup;
		[SerializeField] private GameObject[] safeContents;
		
		private void Awake()
		{
			spriteRenderer.sprite = closed;
			keypadGroup.SetActive(true);
			foreach (var content in safeContents)
				content.gameObject.SetActive(false);
			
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
			foreach (var content in safeContents)
				content.gameObject.SetActive(true);
			
			spriteRenderer.sprite = open;
		}
	}
}
