// Stand-in for the audio middleware's timeline clip that posts a sound event; the editor parts only name the type.
using UnityEngine;

public class AkEventPlayable : ScriptableObject
{
}
