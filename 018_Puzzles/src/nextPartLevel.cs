/*
 * Loads the scene at build index 4 when the player enters this trigger.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class nextPartLevel : MonoBehaviour
{
    private void OnTriggerEnter2D(Collider2D collision)
    {
        if (collision.tag == "Player")
        {
            SceneManager.LoadScene(4);
        }
    }
}
