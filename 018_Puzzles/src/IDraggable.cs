/*
 * Callbacks a dragged object receives at drag start, on each move and on release.
 */
using UnityEngine;

public interface IDraggable
{
	void OnDragStart();
	void OnDrag(Vector2 position);
	void OnDragEnd();
}
