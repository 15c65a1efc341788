/*
 * Melee attack for the 3D player. Pressing Space checks a sphere in front of the player on
 * enemyLayer and calls TakeDamage on each EnemyHealth found.
 */
using UnityEngine;

public class PlayerAttack : MonoBehaviour
{
    [SerializeField] private float attackRadius = 0.5f;
    [SerializeField] private float attackDistance = 1.2f;
    [SerializeField] private int damage = 1;
    [SerializeField] private LayerMask enemyLayer;

    void Update()
    {
        if (Input.GetKeyDown(KeyCode.Space))
        {
            Attack();
        }
    }

    void Attack()
    {
        // The point sits attackDistance along the facing. At the origin facing +Z with defaults,
        // it is (0, 0, 1.2) and covers Z 0.7 to 1.7. OnDrawGizmosSelected repeats this formula, so
        // change both together.
        Vector3 attackPoint = transform.position + transform.forward * attackDistance;
        Collider[] hits = Physics.OverlapSphere(attackPoint, attackRadius, enemyLayer);

        foreach (Collider hit in hits)
        {
            EnemyHealth enemy = hit.GetComponent<EnemyHealth>();
            if (enemy != null)
            {
                enemy.TakeDamage(damage);
            }
        }
    }

    void OnDrawGizmosSelected()
    {
        Gizmos.color = Color.red;
        Vector3 attackPoint = transform.position + transform.forward * attackDistance;
        Gizmos.DrawWireSphere(attackPoint, attackRadius);
    }
}
