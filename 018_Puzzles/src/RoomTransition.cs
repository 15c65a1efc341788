/*
 * A serializable pair that names a source room state and a destination room state.
 */
using System;

[Serializable]
public struct RoomTransition
{
	public RoomState From;
	public RoomState To;
}
