/*
 * Picking this up stops the player's shrinking, shows the shield and sets the powerup flags.
 */
using UnityEngine;

public class Powerup : MonoBehaviour
{
    Fish fish;
    public static bool ispowerup = false;
    [SerializeField] private GameObject playerShield;
    private void OnTriggerEnter2D(Collider2D collision)
    {
        if (collision.tag == "Player")
        {
            Evolver.isPowerup = true;
            // Clearing this flag ends Evolver's shrink loop on its next frame, which starts the
            // 10-second evolve window.
            Evolver.isReducing = false;
            ispowerup = true;
            playerShield.SetActive(true);
            Debug.Log("powerup picked up");
        }
    }
}
