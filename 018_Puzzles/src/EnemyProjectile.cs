using UnityEngine;

/// <summary>
/// Projectile that damages the player on contact or sticks to anything else and expires.
/// </summary>
public class EnemyProjectile : MonoBehaviour
{
    [Header("Daño")]
    [SerializeField] private int damage = 1;

    [Header("Tiempo")]
    [SerializeField] private float lifeTime = 5f;
    [SerializeField] private float stuckLifeTime = 3f;

    private Rigidbody rb;
    private bool hasHit = false;

    void Awake()
    {
        rb = GetComponent<Rigidbody>();
        // Upper bound on lifetime even if the projectile never hits anything.
        Destroy(gameObject, lifeTime);
    }

    private void OnCollisionEnter(Collision collision)
    {
        // Once stuck, further collisions are ignored so it cannot be re-parented or deal damage.
        if (hasHit) return;

        if (collision.gameObject.CompareTag("Player"))
        {
            // CASO 1: ¿Tiene PlayerHealth? (Comportamiento original)
            PlayerHealth health = collision.gameObject.GetComponent<PlayerHealth>();
            if (health != null)
            {
                health.TakeDamage(damage);
            }

            // CASO 2: ¿Es un Personaje del Sprint3? (Nuevo sistema)
            Personaje personaje = collision.gameObject.GetComponent<Personaje>();
            if (personaje != null)
            {
                personaje.RecibirDano(damage);
            }

            Debug.Log($"Proyectil hizo {damage} de daño");
            Destroy(gameObject);
            return;
        }

        StickToSurface(collision);
    }

    void StickToSurface(Collision collision)
    {
        // Set first so contacts arriving while it sticks are ignored.
        hasHit = true;

        // 🔥 detener movimiento
        rb.linearVelocity = Vector3.zero;
        // Kinematic stops physics from moving it off the surface after parenting.
        rb.isKinematic = true;

        // 🔥 pegarlo visualmente en el punto exacto
        transform.position = collision.contacts[0].point;

        // 🔥 que se quede pegado a la superficie
        transform.parent = collision.transform;

        // 🔥 destruir después de un tiempo
        Destroy(gameObject, stuckLifeTime);
    }
}
