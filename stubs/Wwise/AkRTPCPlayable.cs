// Stand-in for the audio middleware's timeline clip that drives a game parameter; the editor parts only name the type.
using UnityEngine;

public class AkRTPCPlayable : ScriptableObject
{
}
