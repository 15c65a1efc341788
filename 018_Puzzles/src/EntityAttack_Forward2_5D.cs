/*
 * Deals 1 damage to each EntityHealth whose collider overlaps a sphere placed attackRange ahead
 * along this object's forward axis.
 */
using UnityEngine;

public class EntityAttack_Forward2_5D : MonoBehaviour
{
    [Header("Attack Settings")]
    [SerializeField] private float attackRange = 1.5f;
    [SerializeField] private float attackRadius = 0.5f;
    [SerializeField] private LayerMask enemyLayer;

public void Attack()
{
    // Example: at the origin facing +z, with range 1.5 and radius 0.5, the sphere covers z from 1
    // to 2. The gizmo repeats this formula, so change both together.
    Vector3 attackPoint =
        transform.position +
        transform.forward * attackRange;

    Collider[] hits = Physics.OverlapSphere(
        attackPoint,
        attackRadius,
        enemyLayer
    );

    foreach (Collider hit in hits)
    {
        EntityHealth health = hit.GetComponent<EntityHealth>();

        if (health != null)
        {
            health.TakeDamage(1);
        }
    }
}

// Para ver el área en el editor
private void OnDrawGizmosSelected()
{
    Gizmos.color = Color.red;

    Vector3 attackPoint =
        transform.position +
        transform.forward * attackRange;

    Gizmos.DrawWireSphere(attackPoint, attackRadius);
}
}
