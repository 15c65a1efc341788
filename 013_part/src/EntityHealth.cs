/*
 * Component that exposes a public TakeDamage method taking integer damage.
 */
using UnityEngine;

public class EntityHealth : MonoBehaviour
{
    public void TakeDamage(int damage)
    {

    }
}
