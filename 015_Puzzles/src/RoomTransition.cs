/*
 * Serializable pair of source and destination room states for one transition.
 */
using System;
using UnityEngine;


[Serializable]
public struct RoomTransition
{
    public RoomState From;
    public RoomState To;
}
