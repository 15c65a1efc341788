/*
 * Holds a reference to the pause canvas object set in the Inspector.
 */
using UnityEngine;

public class PauseUnpause : MonoBehaviour
{

    public GameObject PauseCanvas;
}
