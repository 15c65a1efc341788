/*
 * Holds the player's maximum and current health, starting from a maximum of one, and a public
 * callback taking an integer.
 */
using UnityEngine;

public class PlayerHealth : MonoBehaviour
{
    public int maxHealth = 1;

    public int currentHealth;

    public System.Action<int> OnHealthChanged;

    public void TakeDamage(int dmg = 1)
    {
    }

    public void ResetHealth()
    {
    }
}
