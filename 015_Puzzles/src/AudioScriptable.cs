/*
 * Asset that pairs a room transition with background and effect clips and the pause AudioManager
 * waits before playback.
 */
using UnityEngine;
[CreateAssetMenu(fileName = "AudioScriptable", menuName = "ScriptableObjects/AudioScriptable", order = 1)]
public class AudioScriptable : ScriptableObject
{
    public RoomTransition RoomTransition;
    public RoomState RoomState;
    public AudioClip BgAudioClip;
    public AudioClip SfxAudioClip;
    public float AudioDuaration;
}
