using UnityEngine;

/// <summary>
/// A Rigidbody is added with this component and cannot be removed while the script is attached.
/// </summary>
[RequireComponent(typeof(Rigidbody))]
// This script receives movement input (via SetMovement) and applies 2.5D movement
public class PlayerMovement2_5D : MonoBehaviour
{
    public void SetMovement(Vector2 movement)
    {
    }

    public void EndAttack()
    {
    }

}
