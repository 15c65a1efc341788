/*
 * Ranged enemy built on EnemyBaseAI, which supplies player, rb, moveSpeed and the distance passed
 * in. HandleMovement keeps the enemy in a band around preferredDistance on the XZ plane. Only
 * inside that band does it stop and try to fire a projectile at the player on a fixed interval.
 */
using UnityEngine;

public class EnemyRangedAI : EnemyBaseAI
{
    [Header("Ranged Settings")]
    [SerializeField] private float preferredDistance = 4f;
    [SerializeField] private float projectileSpeed = 6f;
    [SerializeField] private float shootInterval = 2f;

    [SerializeField] private GameObject projectilePrefab;

    private float lastShootTime;

    protected override void HandleMovement(float distance)
    {
        if (player == null) return;

        Vector3 dir = (player.position - transform.position).normalized;

        // ACERCARSE
        if (distance > preferredDistance + 0.5f)
        {
            // The band is ±0.5 around preferredDistance. With 4, the enemy advances beyond 4.5 and
            // backs off below 3.5; at 3.8 it holds and shoots.
            Move(dir);
        }
        // 🔥 ALEJARSE
        else if (distance < preferredDistance - 0.5f)
        {
            Move(-dir);
        }
        else
        {
            // Horizontal motion stops, but vertical velocity is kept so gravity still acts.
            rb.linearVelocity = new Vector3(0f, rb.linearVelocity.y, 0f);
            TryShoot();
        }
    }

    void Move(Vector3 direction)
    {
        Vector3 velocity = rb.linearVelocity;
        // Only X and Z are replaced, so any Y part of direction is dropped and vertical velocity
        // survives.
        velocity.x = direction.x * moveSpeed;
        velocity.z = direction.z * moveSpeed;
        rb.linearVelocity = velocity;
    }

    void TryShoot()
    {
        if (Time.time < lastShootTime + shootInterval) return;

        // The cooldown is stamped before the null checks, so a missing player or prefab still uses
        // up the interval. lastShootTime starts at 0, so the first shot waits shootInterval
        // seconds of game time.
        lastShootTime = Time.time;

        if (player == null || projectilePrefab == null) return;

        // 🧠 Dirección al jugador
        Vector3 dir = (player.position - transform.position).normalized;

        // 🔥 spawn adelante del enemigo
        GameObject projectile = Instantiate(
            projectilePrefab,
            transform.position + dir + Vector3.up * 0.5f,
            Quaternion.LookRotation(dir)
        );

        // This rb is the projectile's body, not the enemy's field of the same name.
        Rigidbody rb = projectile.GetComponent<Rigidbody>();
        if (rb != null)
        {
            rb.linearVelocity = dir * projectileSpeed;
        }

        Debug.Log("Ranged disparó proyectil");
    }
}
