using UnityEngine;

namespace Interection.Draggables
{
	/// <summary>
	/// The object moves only along the segment from start to end.
	/// </summary>
	public class ConstrainedDraggable : MonoBehaviour, IDraggable
	{
		[SerializeField] private Transform start;
		[SerializeField] private Transform end;
		
		public void OnDragStart()
		{
		}

		/// <summary>
		/// t is the projection onto the segment: start (0,0), end (4,0), cursor (2,3) gives t 0.5
		/// and position (2,0). Start and end must differ, or t divides by zero.
		/// </summary>
		public void OnDrag(Vector2 position)
		{
			Vector3 a = start.position;
			Vector3 b = end.position;
			Vector3 p = position;

			Vector3 ab = b - a;

			// Project point onto the infinite line
			float t = Vector3.Dot(p - a, ab) / Vector3.Dot(ab, ab);

			// Clamp so the point cannot go beyond the segment
			t = Mathf.Clamp01(t);

			// Snap to the segment's closest allowed location
			transform.position = a + ab * t;
		}

		public void OnDragEnd()
		{
		}
	}
}
