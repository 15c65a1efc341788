/*
 * Tank enemy built on EnemyBaseAI. It steers straight at the player on the XZ plane at moveSpeed.
 * While its collision with the Player-tagged object persists, it deals contactDamage at most once
 * per attackCooldown.
 */
using UnityEngine;

public class EnemyTankAI : EnemyBaseAI
{
    [Header("Tank Settings")]
    [SerializeField] private int contactDamage = 1;

    protected override void HandleMovement(float distance)
    {
        if (player == null) return;

        Vector3 dir = (player.position - transform.position).normalized;

        // Vertical velocity is kept so gravity still applies.
        Vector3 velocity = rb.linearVelocity;
        velocity.x = dir.x * moveSpeed;
        velocity.z = dir.z * moveSpeed;

        rb.linearVelocity = velocity;
    }

    void OnCollisionStay(Collision collision)
    {
        if (!collision.gameObject.CompareTag("Player")) return;

        if (Time.time >= lastAttackTime + attackCooldown)
        {
            // CASO 1: ¿Tiene PlayerHealth? (Comportamiento original)
            PlayerHealth health = collision.gameObject.GetComponent<PlayerHealth>();
            // Each of PlayerHealth and Personaje that is present receives contactDamage.
            if (health != null)
            {
                health.TakeDamage(contactDamage);
                Debug.Log($"Tank hizo {contactDamage} de daño por contacto");
            }

            // CASO 2: ¿Es un Personaje del Sprint3? (Nuevo sistema)
            Personaje personaje = collision.gameObject.GetComponent<Personaje>();
            if (personaje != null)
            {
                personaje.RecibirDano(contactDamage);
            }

            // The cooldown is stamped even when neither component is found.
            lastAttackTime = Time.time;
        }
    }
}
