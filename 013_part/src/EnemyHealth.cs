/*
 * Keeps a health value that only this class can set, plus an integer damage entry point.
 */
using UnityEngine;

public class EnemyHealth : MonoBehaviour
{
    public int CurrentHealth { get; private set; }

    public void TakeDamage(int damage)
    {

    }
}
