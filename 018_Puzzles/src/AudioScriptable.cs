/*
 * Asset that pairs a room transition and a room state with a background clip and an effect clip;
 * RoomManager looks these assets up by transition.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "AudioScriptable", menuName = "ScriptableObjects/AudioScriptable", order = 1)]
public class AudioScriptable : ScriptableObject
{
    public RoomTransition RoomTransition; // from where -> to where
    public RoomState RoomState;

    public AudioClip BgAudioClip;
    public AudioClip SfxAudioClip;

    public float AudioDuaration;


}
