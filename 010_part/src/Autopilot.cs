/*
 * Unity component whose IsAutopilotEnabled property always returns false; nothing in the class can
 * change it.
 */
using UnityEngine;

public class Autopilot : MonoBehaviour
{
    public bool IsAutopilotEnabled
    {
        get{return false;}
    }
}
