/*
 * Only logs incoming damage; no health value is kept or reduced.
 */
using UnityEngine;

public class EntityHealth : MonoBehaviour
{
public void TakeDamage(int damage)
{
    Debug.Log("Entity recibió daño: " + damage);
}
}
