/*
 * Moves a 3D player on the XZ plane from 2D input and drives its Animator. SetMovement stores the
 * input, FixedUpdate turns it into velocity, and Update feeds the blend tree. While the Animator's
 * IsAttacking bool is true, the body is held still and the facing stays on lastDirection until
 * EndAttack clears the bool.
 */
using UnityEngine;

[RequireComponent(typeof(Rigidbody))]
public class PlayerMovement2_5D : MonoBehaviour
{
    [SerializeField] private float speed = 5f;

    private Rigidbody rb;
    private Animator animator;

    private Vector3 input;
    private Vector3 lastDirection = Vector3.down;

    void Awake()
    {
        rb = GetComponent<Rigidbody>();
        animator = GetComponent<Animator>();
    }

    void FixedUpdate()
    {
        if (animator.GetBool("IsAttacking"))
        {
            // Clears all velocity, vertical included, for the whole attack.
            rb.linearVelocity = Vector3.zero;
            return;
        }

        Vector3 velocity = rb.linearVelocity;
        velocity.x = input.x * speed;
        velocity.z = input.z * speed;

        rb.linearVelocity = velocity;
    }

    void Update()
    {
        Vector3 visualDirection = animator.GetBool("IsAttacking")
            ? lastDirection
            : input;

        animator.SetFloat("PosX", visualDirection.x);
        animator.SetFloat("PosY", visualDirection.z); // Z → Blend Tree Y

        animator.SetBool("IsMoving", input.magnitude > 0.01f);
    }

    public void SetMovement(Vector2 movement)
    {
        // Vector2 → Vector3 (XZ)
        input = new Vector3(movement.x, 0f, movement.y).normalized;

        // Input is normalised first, so a diagonal (1, 1) becomes about (0.71, 0, 0.71) and moves
        // no faster than a straight press. Near-zero input does not overwrite lastDirection, so
        // the last facing survives release.
        if (input.magnitude > 0.01f)
            lastDirection = input;
    }

    public void EndAttack()
    {
        animator.SetBool("IsAttacking", false);
    }
}
