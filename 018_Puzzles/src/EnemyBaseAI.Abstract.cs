/*
 * Base for Rigidbody enemies that act only while the Player-tagged object is in range. Awake
 * caches the body and finds the player once, and FixedUpdate measures the distance and hands it to
 * the subclass's HandleMovement.
 */
using UnityEngine;

[RequireComponent(typeof(Rigidbody))]
public abstract class EnemyBaseAI : MonoBehaviour
{
    [Header("Base Stats")]
    [SerializeField] protected float moveSpeed = 2f;
    [SerializeField] protected float detectionRange = 6f;
    [SerializeField] protected float attackCooldown = 1f;

    protected Transform player;
    protected Rigidbody rb;
    protected float lastAttackTime;

    protected virtual void Awake()
    {
        rb = GetComponent<Rigidbody>();

        GameObject found = GameObject.FindGameObjectWithTag("Player");
        if (found != null)
            player = found.transform;
    }

    protected virtual void FixedUpdate()
    {
        if (player == null)
            return;

        float distance =
            Vector3.Distance(transform.position, player.position);

        if (distance <= detectionRange)
        {
            HandleMovement(distance);
        }
    }

    /// <summary>
    /// Called only while the player is within detectionRange. Outside that range nothing here
    /// touches the velocity.
    /// </summary>
    protected abstract void HandleMovement(float distance);
}
