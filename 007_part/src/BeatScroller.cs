/*
 * Holds a tempo value and a start flag as editable component fields.
 */
using UnityEngine;

public class BeatScroller : MonoBehaviour
{
    public float beatTempo = 100f;
    public bool hasStarted;
}
