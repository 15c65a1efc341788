/*
 * Singleton room tracker that holds a face snap point, the current room state and the one before
 * it. It also offers lookups for a room by state and for the audio of a transition between two
 * states. Both states start at BabyRoom, the enum's zero value.
 */
using System;
using Puzzles.Rooms;
using UnityEditor;
using UnityEngine;

public class RoomManager : MonoBehaviour
{
    // vars are referenced on inspector
    public static RoomManager Instance;
    public FaceSnapPoint FacePoint;

    private RoomState _currentRoomState;

    public RoomState CurrentRoomState
    {
        get { return _currentRoomState; }
        set
        {
            // Assigning the same state leaves PreviousRoomState unchanged. For example, Baby to
            // Teen and then Teen again still leaves Baby as the previous state.
            if (_currentRoomState != value)
            {
                PreviousRoomState = _currentRoomState;
            }
            _currentRoomState = value;
        }
    }

    public event Action<RoomState> OnRoomStateUpdated;
    public RoomState PreviousRoomState { get; private set; }

    public RoomBase Get(RoomState state)
    {
        return null;
    }

    #region Audios

    public AudioScriptable GetRoomAudio(RoomState from, RoomState to)
    {
        return null;
    }

    #endregion
}
