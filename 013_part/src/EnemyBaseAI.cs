using UnityEngine;

/// <summary>
/// Unity adds a Rigidbody when this component is added and blocks removing it while an enemy AI
/// stays attached.
/// </summary>
[RequireComponent(typeof(Rigidbody))]
// Base abstract class for all enemy AI, handles shared movement and attack
public abstract class EnemyBaseAI : MonoBehaviour
{
    /// <summary>
    /// Defaults apply only until a value is set in the inspector; the saved scene or prefab value
    /// wins after that.
    /// </summary>
    [Header("Base Stats")]
    [SerializeField] protected float moveSpeed = 2f;
    [SerializeField] protected float detectionRange = 10f;
    /// <summary>
    /// Cooldown is in seconds.
    /// </summary>
    [SerializeField] protected float attackCooldown = 1f;

    protected Transform player;
    protected Rigidbody rb;
    /// <summary>
    /// Starts at 0, the same value Time.time has when play starts.
    /// </summary>
    protected float lastAttackTime = 0f;

    // Awake assigns components and gets a player reference with the tag "Player"
    protected virtual void Awake()
    {
    }

    // FixedUpdate detects the player, if nearby moves toward him or attacks.
    // The AI autonomously manages movement, does not depend on the PlayerMovement2_5D component.
    protected virtual void FixedUpdate()
    {
    }
    
    // Abstract method: each enemy implements the movement differently
    protected abstract void HandleMovement(float distance);
}
