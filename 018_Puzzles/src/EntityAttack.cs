/*
 * Deals 1 damage to every EntityHealth on targetLayer whose collider overlaps a sphere of radius
 * range around this object, once per overlapping collider. Call Attack at the moment a hit should
 * land.
 */
using UnityEngine;

public class EntityAttack : MonoBehaviour
{
    [SerializeField] private LayerMask targetLayer;
    [SerializeField] private float range = 1.5f;

public void Attack()
{
    Collider[] hits = Physics.OverlapSphere(transform.position, range, targetLayer);

    foreach (Collider hit in hits)
    {
        EntityHealth health = hit.GetComponent<EntityHealth>();
        if (health != null)
        {
            health.TakeDamage(1);
        }
    }
}

private void OnDrawGizmosSelected()
{
    Gizmos.color = Color.red;
    Gizmos.DrawWireSphere(transform.position, range);
}
}
