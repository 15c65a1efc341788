/*
 * Holds speed, acceleration, walk-sound frequency, a hard-stop flag and an animator.
 */
using UnityEngine;

public class PlayerController : MonoBehaviour
{

    public float speed;
    public float accel;

    public float WalkSFXFrequency;

    public bool hardStop;

    public Animator animator;
}
