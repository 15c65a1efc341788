/*
 * Running score total on the player, raised by AddScore when EnemyHealth kills an enemy.
 */
using UnityEngine;

public class PlayerScore : MonoBehaviour
{
    public int Score { get; private set; }

    public void AddScore(int amount)
    {
        Score += amount;
        Debug.Log("Score actual: " + Score);
    }
}
