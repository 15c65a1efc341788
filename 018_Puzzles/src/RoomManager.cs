/*
 * Persistent singleton that owns the current room state. Setting CurrentRoomState to a new value
 * records the previous one, plays the audio for that transition, shows only the matching room,
 * then raises OnRoomStateUpdated. Rooms and audio assets are indexed by state and by transition in
 * Awake. GetRoomAudio remaps some transitions, such as teen-hood to bachelor, before the lookup.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Puzzles.Rooms;
using UnityEngine;

public class RoomManager : MonoBehaviour
{
    public static RoomManager Instance;

    RoomState currentRoomState;
    RoomState previousRoomState;

    [SerializeField]
    List<RoomBase> rooms;

    [SerializeField]
    private List<AudioScriptable> roomAudios;

    Dictionary<RoomTransition, AudioScriptable> roomAudioDict = new Dictionary<RoomTransition, AudioScriptable>();
    Dictionary<RoomState, RoomBase> roomPrefabDictionary = new Dictionary<RoomState, RoomBase>();
    GameObject currentRoomPrefab;

    public FaceSnapPoint FacePoint;

    public RoomState CurrentRoomState
    {
        get
        {
            return currentRoomState;
        }
        set
        {
            // Assigning the current value does nothing, so no audio plays and no event fires.
            if (currentRoomState == value)
                return;
            previousRoomState = currentRoomState;
            currentRoomState = value;
            OnRoomStateChanged();
        }
    }

    public RoomState PreviousRoomState => previousRoomState;
    
    public event Action<RoomState> OnRoomStateUpdated;

    void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
            // Survives scene loads; a second instance destroys its own GameObject.
            DontDestroyOnLoad(gameObject);
        }
        else
        {
            Destroy(gameObject);
        }

        InitializeDictionary();
        // Written through the field, not the property, so the starting room runs no
        // OnRoomStateChanged and raises no event.
        currentRoomState = RoomState.BabyRoom;
    }

    void InitializeDictionary()
    {
        roomPrefabDictionary.Clear();

        foreach (var prefab in rooms)
        {
            // The first room or audio for each key wins; later duplicates are skipped.
            if (!roomPrefabDictionary.ContainsKey(prefab.RoomState))
            {
                roomPrefabDictionary.Add(prefab.RoomState, prefab);
            }
        }

        foreach (var so in roomAudios)
        {
            if (!roomAudioDict.ContainsKey(so.RoomTransition))
            {
                roomAudioDict.Add(so.RoomTransition, so);
            }
        }

        Debug.Log($"Dict initialized with {roomPrefabDictionary.Count} rooms and {roomAudioDict.Count} audios.");
    }

    void OnRoomStateChanged()
    {
        Debug.Log("Room State Changed to: " + CurrentRoomState + "from: " + PreviousRoomState);

        // Both calls take the same asset; AudioManager plays nothing for a null result.
        AudioManager.instance?.PlaySfxAudio(GetRoomAudio(PreviousRoomState, CurrentRoomState));
        AudioManager.instance?.PlayBGAudio(GetRoomAudio(PreviousRoomState, CurrentRoomState));

        foreach (var (state, prefab) in roomPrefabDictionary)
        {
            prefab.SetShow(state == currentRoomState);
        }

        OnRoomStateUpdated?.Invoke(currentRoomState);
    }

    public RoomBase Get(RoomState state)
    {
        // The indexer throws KeyNotFoundException for a state with no registered room.
        return roomPrefabDictionary[state];
    }

    public AudioScriptable GetRoomAudio(RoomState from, RoomState to)
    {
        if (to == RoomState.ElderHoodRoom)
        {
            // Any move into elder-hood uses the married-to-elder-hood asset; this indexer throws
            // if that asset is absent.
            return roomAudioDict[new RoomTransition() { From = RoomState.MarriedRoom, To = RoomState.ElderHoodRoom }];
        }
        
        // Teen-hood and bachelor share audio. Example: TeenHood to Bachelor becomes Bachelor to
        // Bachelor, which then uses the Baby-to-Bachelor asset.
        if (from == RoomState.TeenHoodRoom)
        {
            from = RoomState.BachelorRoom;
        }

        if (to == RoomState.TeenHoodRoom)
        {
            to = RoomState.BachelorRoom;
        }

        if (from == RoomState.BachelorRoom && to == RoomState.BachelorRoom)
        {
            return roomAudioDict[new RoomTransition() { From = RoomState.BabyRoom, To = RoomState.BachelorRoom }];
        }


        // Any other pair without an asset yields null.
        if (roomAudioDict.TryGetValue(new RoomTransition() { From = from, To = to }, out var result))
        {
            return result;
        }

        return null;
    }
}
