/*
 * Holds an enemy's health for the 3D combat path. TakeDamage subtracts damage; at zero or below,
 * it awards scoreValue to the PlayerScore on the Player-tagged object and destroys the enemy.
 */
using UnityEngine;

public class EnemyHealth : MonoBehaviour
{
    [SerializeField] private int maxHealth = 3;

    [SerializeField] private int scoreValue = 10;

    public int CurrentHealth { get; private set; }

    void Awake()
    {
        CurrentHealth = maxHealth;
    }

    public void TakeDamage(int damage)
    {
        Debug.Log("Enemy recibió daño: " + damage);
        CurrentHealth -= damage;

        if (CurrentHealth <= 0)
        {
            Die();
        }
    }

    void Die()
    {
        GiveScoreToPlayer();
        Destroy(gameObject);
    }

    void GiveScoreToPlayer()
    {
        GameObject player = GameObject.FindGameObjectWithTag("Player");
        // With no tagged Player or no PlayerScore, the enemy still dies without awarding score.
        if (player == null) return;

        PlayerScore score = player.GetComponent<PlayerScore>();
        if (score != null)
        {
            score.AddScore(scoreValue);
        }
    }
}
