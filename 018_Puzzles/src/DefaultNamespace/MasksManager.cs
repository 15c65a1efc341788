/*
 * Stores each mask under its room state on wake-up and hides it, then shows or hides one room's
 * mask on request. Holding Left Ctrl and Left Alt and pressing K shows every mask.
 */
using System.Collections.Generic;
using Puzzles.Rooms;
using UnityEngine;

namespace DefaultNamespace
{
	public class MasksManager : MonoBehaviour
	{
		[SerializeField] private MaskDraggable[] masks;
		private Dictionary<RoomState, MaskDraggable> masksDictionary = new Dictionary<RoomState, MaskDraggable>();
		
		private void Awake()
		{
			foreach (var mask in masks)
			{
				// Add throws on a duplicate room state, so each state can have only one mask.
				masksDictionary.Add(mask.RoomState, mask);
				mask.gameObject.SetActive(false);
			}
		}
		
		public void SetMaskEnabled(RoomState roomState, bool enable)
		{
			masksDictionary[roomState].gameObject.SetActive(enable);
		}
		
		private void Update()
		{
			if (Input.GetKey(KeyCode.LeftControl) && Input.GetKey(KeyCode.LeftAlt) && Input.GetKeyDown(KeyCode.K))
			{
				foreach (var mask in masks)
					mask.gameObject.SetActive(true);
			}
		}
	}
}
