// Stand-in for the audio middleware's timeline track of game parameter clips; the editor parts only name the type.
using UnityEngine;

public class AkRTPCTrack : ScriptableObject
{
}
