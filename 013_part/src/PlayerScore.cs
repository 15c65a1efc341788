/*
 * Keeps an integer score that starts at zero and that only this class can set.
 */
using UnityEngine;

public class PlayerScore : MonoBehaviour
{
    public int Score { get; private set; } = 0;

    public void AddScore(int amount)
    {
    }
}
