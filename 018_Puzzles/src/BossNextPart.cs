/*
 * Starts the boss part of a level when something enters this trigger. Any collider activates the
 * jellyfish, but only the player starts the camera move and resets the shrink and powerup flags.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class BossNextPart : MonoBehaviour
{
    [SerializeField] private Animator _cameraAnim;
    [SerializeField] private GameObject jellyfish;

    private void OnTriggerEnter2D(Collider2D collision)
    {
        if (jellyfish != null)
        {
            jellyfish.SetActive(true);
        }

        if (collision.tag == "Player" && _cameraAnim != null)
        {
            _cameraAnim.SetBool("isMove", true);
            Powerup.ispowerup = false;
            // Setting the flag does not restart the shrink coroutine; only Evolver.StartScaling
            // does.
            Evolver.isReducing = true;
        }
    }
}
