/*
 * A serializable pairing of a room state with a sprite, editable in the inspector.
 */
using System;
using UnityEngine;
using Tween = DG.Tweening.Tween;

namespace Puzzles
{
	[Serializable]
	public struct CalendarPair
	{
		public RoomState roomState;
		public Sprite sprite;
	}
}
