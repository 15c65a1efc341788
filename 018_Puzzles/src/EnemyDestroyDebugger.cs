/*
 * Logs a warning when this object is destroyed, and the name of each 3D trigger or collision
 * contact.
 */
using UnityEngine;

public class EnemyDestroyDebugger : MonoBehaviour
{
    void OnDestroy()
    {
        Debug.Log("⚠️ ENEMIGO DESTRUIDO POR ALGO EXTERNO");
    }

    void OnTriggerEnter(Collider other)
    {
        Debug.Log("Trigger tocado con: " + other.name);
    }

    void OnCollisionEnter(Collision collision)
    {
        Debug.Log("Colisión con: " + collision.gameObject.name);
    }
}
