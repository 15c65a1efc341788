/*
 * Base room component. Showing or hiding the room toggles its holder object, then calls a hook
 * that subclasses can override to sync extra content.
 */
using UnityEngine;

namespace Puzzles.Rooms
{
	public abstract class RoomBase : MonoBehaviour
	{
		[SerializeField] private GameObject holder;

		public abstract RoomState RoomState { get; }
		public GameObject Holder => holder;
		public void SetShow(bool show)
		{
			holder.SetActive(show);
			OnRoomSetShow(show);
		}

		protected virtual void OnRoomSetShow(bool show)
		{
		}
	}
}
