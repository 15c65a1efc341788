/*
 * Holds single-line jokes and setup/punch-line pairs, with each pair kept in the serializable
 * doubleString struct.
 */
using UnityEngine;

public class PunManager : MonoBehaviour
{

    public string[] shortJokes;
    [System.Serializable]
    public struct doubleString
    {
        public string setup, punchLine;
    }
    public doubleString[] doubleJokes;

    public float TimerTim;
}
