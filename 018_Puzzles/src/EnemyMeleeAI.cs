/*
 * Melee enemy that steers its horizontal velocity toward the player until it is within
 * stopDistance, then halts and strikes on a cooldown. Each strike damages both the PlayerHealth
 * and the Personaje on the player when they are present.
 */
using UnityEngine;

public class EnemyMeleeAI : EnemyBaseAI
{
    [Header("Melee Settings")]
    [SerializeField] private float stopDistance = 1f;
    [SerializeField] private int attackDamage = 1;

    protected override void HandleMovement(float distance)
    {
        if (player == null)
            return;

        Vector3 direction =
            (player.position - transform.position).normalized;

        if (distance > stopDistance)
        {
            // Only x and z are replaced, so the y velocity from gravity is kept.
            Vector3 velocity = rb.linearVelocity;

            velocity.x = direction.x * moveSpeed;
            velocity.z = direction.z * moveSpeed;

            rb.linearVelocity = velocity;
        }
        else
        {
            // Detener movimiento horizontal
            rb.linearVelocity =
                new Vector3(0f, rb.linearVelocity.y, 0f);

            // Uses the same timing as CanAttack: the first hit lands once Time.time reaches
            // attackCooldown, then one per cooldown while the player stays close.
            if (Time.time >= lastAttackTime + attackCooldown)
            {
                AttackPlayer();
                lastAttackTime = Time.time;
            }
        }
    }

    private void AttackPlayer()
    {
        if (player == null)
            return;

        PlayerHealth health =
            player.GetComponent<PlayerHealth>();

        if (health != null)
        {
            health.TakeDamage(attackDamage);

            Debug.Log(
                $"Melee atacó por {attackDamage} de daño"
            );
        }

        Personaje personaje =
            player.GetComponent<Personaje>();

        if (personaje != null)
        {
            personaje.RecibirDano(attackDamage);
        }
    }
}
