/*
 * Hides the door's locks at start. On the first door click, it plays the intro clip, shows the
 * locks with their appear animation and enables the teen room mask.
 */
using DefaultNamespace;
using UnityEngine;

namespace Puzzles.Rooms
{
	public class BabyRoom : RoomBase
	{
		[SerializeField] private Door door;
		[SerializeField] private MasksManager masksManager;
		[SerializeField] private AudioClip introClip;

		public override RoomState RoomState => RoomState.BabyRoom;

		private bool doorClicked = false;

		private void Start()
		{
			door.OnInteract += OnDoorClick;
			door.SetShowLock(false);
		}

		private void OnDoorClick()
		{
			if (doorClicked) 
				return;
			
			doorClicked = true;
			AudioManager.instance.PlaySfxAudioOneShot(introClip);
			
			// Showing the locks also makes the door unclickable.
			door.SetShowLock(true);
			door.StartAppearAnimation();
			
			masksManager.SetMaskEnabled(RoomState.TeenHoodRoom, true);
		}
	}
}
