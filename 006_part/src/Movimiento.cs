/*
 * Holds one public AudioSource, which Unity serializes and shows in the Inspector.
 */
using UnityEngine;
public class Movimiento : MonoBehaviour
{
    public AudioSource Camina;
}
