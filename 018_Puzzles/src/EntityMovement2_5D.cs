/*
 * Moves this body on the XZ plane from 2D input given to SetMovement, setting the velocity every
 * physics step and facing the direction of travel.
 */
using UnityEngine;

[RequireComponent(typeof(Rigidbody))]
public class EntityMovement2_5D : MonoBehaviour
{
   [SerializeField] private float moveSpeed = 5f;

    private Rigidbody rb;
    private Vector3 input;

    private void Awake()
    {
        rb = GetComponent<Rigidbody>();
        rb.useGravity = false;

        rb.constraints =
        RigidbodyConstraints.FreezePositionY |
        RigidbodyConstraints.FreezeRotation;
    }

    private void FixedUpdate()
    {
        Vector3 velocity = new Vector3(
            input.x * moveSpeed,
            0f,
            input.z * moveSpeed
        );

        rb.linearVelocity = velocity;

        // Orientar hacia movimiento horizontal
        if (input.sqrMagnitude > 0.01f)
        transform.forward = input;
    }

   public void SetMovement(Vector2 movement)
{
    // Normalizing makes diagonal input (1, 1) move at moveSpeed rather than 1.41 times it. Zero
    // input stays zero, so FixedUpdate keeps the last facing.
    input = new Vector3(
        movement.x,
        0f,
        movement.y
    ).normalized;
}
}
