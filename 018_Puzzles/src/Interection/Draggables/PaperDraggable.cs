/*
 * Drags a paper sprite and fades it out as it moves away from where the drag began. On release it
 * either reports itself cleared and is destroyed, or snaps back fully opaque.
 */
using System;
using UnityEngine;

namespace Interection.Draggables
{
	public class PaperDraggable : MonoBehaviour, IDraggable
	{
		[SerializeField] private SpriteRenderer spriteRenderer;
		[SerializeField] private float minDistance = 5f;
		[SerializeField] private float distance = 20f;
		[SerializeField] private int dragSortingOrder = 999;
		
		private Vector3 startPos;
		private float currentDistance;
		private Camera cam;
		
		public event Action<PaperDraggable> OnCleared;
		
		public void OnDragStart()
		{
			cam = Camera.main;
			startPos = transform.position;
			spriteRenderer.sortingOrder = dragSortingOrder;
		}

		public void OnDrag(Vector2 position)
		{
			currentDistance = Vector2.Distance(startPos, position);
			// With distance 20, a 10-unit drag gives alpha 0.5, so opacity is 0.5. At 20 units or
			// more the sprite is fully transparent.
			float alpha = Mathf.Clamp01(currentDistance / distance);
			
			Color c = spriteRenderer.color;
			c.a = 1f - alpha;
			spriteRenderer.color = c;

			transform.position = position;
		}
        
		public void OnDragEnd()
		{
			if (currentDistance >= minDistance)
			{
				// Moved far enough, mark as cleared
				OnCleared?.Invoke(this);
				
				// Listeners run before this call, so they still receive a live object.
				Destroy(gameObject);
			}
			else
			{
				// Revert to original position and opacity
				Color c = spriteRenderer.color;
				c.a = 1f;
				spriteRenderer.color = c;
				
				transform.position = startPos;
			}
		}
		
		private void OnDrawGizmos()
		{
			if (!spriteRenderer)
				spriteRenderer = GetComponent<SpriteRenderer>();
		}
	}
}
