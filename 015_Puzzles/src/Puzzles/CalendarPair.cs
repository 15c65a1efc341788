/*
 * Serializable pairing of a room state with the sprite for it.
 */
using System;
using UnityEngine;

namespace Puzzles
{
    [Serializable]
    public struct CalendarPair
    {
        public RoomState roomState;
        public Sprite sprite;
    }
}
