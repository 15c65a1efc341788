using UnityEngine;

/// <summary>
/// Unity adds a Rigidbody with this component and keeps it from being removed while this script is
/// attached.
/// </summary>
[RequireComponent(typeof(Rigidbody))]
// This script applies 2.5D movement using world-space forces with isometric adjustment
public class EntityMovement2_5D : MonoBehaviour
{
    public void SetMovement(Vector2 movement)
    {

    }

}
