using UnityEngine;

/// <summary>
/// Deals damage to the player when in contact.
/// Includes a cooldown to prevent instant repeated damage.
/// </summary>
public class DamageOnTouch : MonoBehaviour
{
    public int damage = 1;

    [Header("Cooldown")]
    public float damageCooldown = 1f;   // Time between damage applications

    /// <summary>
    /// Starts at zero, so the first contact damages at once when damageCooldown is no larger than
    /// the time since startup.
    /// </summary>
    private float lastDamageTime;

    /// <summary>
    /// Triggered when the player first enters the damage area.
    /// </summary>
    /// <param name="other">The collider that entered this trigger</param>
    private void OnTriggerEnter2D(Collider2D other)
    {
        TryDamage(other);
    }

    /// <summary>
    /// Triggered every frame while the player remains inside the damage area.
    /// </summary>
    /// <param name="other">The collider currently inside this trigger</param>
    private void OnTriggerStay2D(Collider2D other)
    {
        TryDamage(other);
    }

    /// <summary>
    /// Attempts to damage the player if cooldown has expired.
    /// </summary>
    /// <param name="other">Collider to evaluate for damage</param>
    private void TryDamage(Collider2D other)
    {
        // Non-player colliders never touch the cooldown, so they cannot delay damage to the
        // player.
        if (!other.CompareTag("Player")) return;

        // Check cooldown timer
        if (Time.time < lastDamageTime + damageCooldown) return;

        var health = other.GetComponent<PlayerHealth>();
        if (health != null)
        {
            health.TakeDamage(damage);
            // Set only after damage is actually applied, so a player object without PlayerHealth
            // never starts the cooldown.
            lastDamageTime = Time.time; // Reset cooldown
        }
    }
}
