/*
 * Caches the capsule collider and rigidbody that the RequireComponent attributes add, and exposes
 * them through read-only properties once Awake has run.
 */
using UnityEngine;
using UnityEngine.InputSystem;

[RequireComponent(typeof(CapsuleCollider2D), typeof(Rigidbody2D))]
[RequireComponent(typeof(PlayerInput))]
public class Movement2D : MonoBehaviour
{
    private CapsuleCollider2D _collider;
    private Rigidbody2D _rigidbody;
    public Vector2 Velocity { get; }
    /// <summary>
    /// Both properties return null if read before Awake.
    /// </summary>
    public CapsuleCollider2D Collider => _collider;
    public Rigidbody2D Rigidbody => _rigidbody;
    private void Awake()
    {
        // Get component references
        _collider = GetComponent<CapsuleCollider2D>();
        _rigidbody = GetComponent<Rigidbody2D>();
    }

    private void Update()
    {

    }
}
