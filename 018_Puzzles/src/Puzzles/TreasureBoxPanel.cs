/*
 * Keeps the mask and key hidden until the item spot reports it was executed. It then switches to
 * the open chest sprite and reveals both.
 */
using UnityEngine;

namespace Puzzles
{
	public class TreasureBoxPanel : MonoBehaviour
	{
		[SerializeField] private SpriteRenderer spriteRenderer;
		[SerializeField] private Sprite closedChest;
		[SerializeField] private Sprite openChest;
		[SerializeField] private GameObject mask;
		[SerializeField] private GameObject key;
		[SerializeField] private ItemSpot spot;

		
		private void Awake()
		{
			spot.OnItemSpotExecuted += OnKeyInserted;
			mask.gameObject.SetActive(false);
			key.gameObject.SetActive(false);
		}

		/// <summary>
		/// Public, so it can also be called directly without going through the spot.
		/// </summary>
		public void OnKeyInserted()
		{
			spriteRenderer.sprite = openChest;
			mask.gameObject.SetActive(true);
			key.gameObject.SetActive(true);
		}
	}
}
