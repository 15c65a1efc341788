/*
 * Holds a reference to a Vengence component set in the Inspector.
 */
using UnityEngine;

public class BlackHole : MonoBehaviour
{

    public Vengence vgnce;
}
