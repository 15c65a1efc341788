/*
 * Unity component whose IsMoving property always returns false; the class keeps no movement state.
 */
using UnityEngine;

public class DotMovement : MonoBehaviour
{
    public bool IsMoving
    {
        get { return false; }
    }


}
