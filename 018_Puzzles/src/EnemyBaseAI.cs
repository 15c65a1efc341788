/*
 * Base for Rigidbody enemies that pass the player distance to HandleMovement within detectionRange
 * and clear horizontal velocity outside it. Subclasses pair CanAttack with RegisterAttack to space
 * attacks by attackCooldown.
 */
using UnityEngine;

[RequireComponent(typeof(Rigidbody))]
public class EnemyBaseAI : MonoBehaviour
{
    [Header("Movement")]
    [SerializeField] protected float moveSpeed = 2f;
    protected Rigidbody rb;
    /// <summary>
    /// Can be set in the Inspector, and Awake searches by the Player tag only when it is left
    /// empty.
    /// </summary>
    [SerializeField] protected Transform player;

    [Header("Detection")]
    [SerializeField] protected float detectionRange = 6f;

    [Header("Attack")]
    [SerializeField] protected float attackCooldown = 1.5f;
    protected float lastAttackTime;

    protected virtual void Awake()
    {
        rb = GetComponent<Rigidbody>();

        // 🔒 Congelar rotación (evita bugs físicos)
        rb.constraints = RigidbodyConstraints.FreezeRotation;

        // Buscar jugador (robusto)
        if (player == null)
        {
            GameObject p = GameObject.FindGameObjectWithTag("Player");
            if (p != null)
                player = p.transform;
        }
    }

    /// <summary>
    /// With no player found, the enemy keeps whatever velocity it already has.
    /// </summary>
    void FixedUpdate()
    {
        if (player == null) return;

        float distance = Vector3.Distance(transform.position, player.position);

        // 🎯 Solo actúa si el jugador está cerca
        if (distance <= detectionRange)
        {
            HandleMovement(distance);
        }
        else
        {
            StopMovement();
        }
    }

    protected virtual void HandleMovement(float distance)
    {
        // Se implementa en tipos hijos
    }

    protected void StopMovement()
    {
        // ⚠️ NO tocar Y (gravedad)
        Vector3 velocity = rb.linearVelocity;
        velocity.x = 0f;
        velocity.z = 0f;
        rb.linearVelocity = velocity;
    }

    protected bool CanAttack()
    {
        // Example: an attack at 10 s with a 1.5 s cooldown allows the next one at 11.5 s.
        // lastAttackTime starts at 0, so the first attack is allowed from 1.5 s.
        return Time.time >= lastAttackTime + attackCooldown;
    }

    protected void RegisterAttack()
    {
        lastAttackTime = Time.time;
    }
}
