/*
 * Tracks integer health and reports changes through static events carrying current and max health.
 * Awake fills health to max, TakeDamage subtracts and raises the died event when health is at or
 * below zero, Heal adds with clamping, and ResetHealth refills.
 */
using System;
using UnityEngine;

public class PlayerHealth : MonoBehaviour
{
    [Header("Health Settings")]
    public int maxHealth = 3;
    public int currentHealth;

    public int CurrentHealth => currentHealth;

    /// <summary>
    /// These events are static, so listeners subscribe without a reference to an instance. The
    /// invoke in Awake only reaches listeners that are already subscribed.
    /// </summary>
    public static event Action<int, int> OnHealthChanged;
    public static event Action OnPlayerDied;

    void Awake()
    {
        currentHealth = maxHealth;
        OnHealthChanged?.Invoke(currentHealth, maxHealth);
    }

    public void TakeDamage(int amount)
    {
        currentHealth -= amount;
        OnHealthChanged?.Invoke(currentHealth, maxHealth);

        if (currentHealth <= 0)
        {
            OnPlayerDied?.Invoke();
        }
    }

    public void Heal(int amount)
    {
        currentHealth += amount;
        // For example, healing 5 from 2 gives 7, which is clamped to a maxHealth of 3.
        currentHealth = Mathf.Clamp(currentHealth, 0, maxHealth);

        OnHealthChanged?.Invoke(currentHealth, maxHealth);
    }

    public void ResetHealth()
    {
        currentHealth = maxHealth;
        OnHealthChanged?.Invoke(currentHealth, maxHealth);
    }
}
