/*
 * Shows the win screen when the player reaches the finish, unless the lose screen is already
 * showing.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class Finish : MonoBehaviour
{
    [SerializeField] private GameObject gamewinui;
    [SerializeField] private GameObject gameloseui;

    private void OnTriggerEnter2D(Collider2D collision)
    {
        // Checking the lose UI stops a player who has already lost from also winning.
        if (collision.tag == "Player" && gameloseui.activeInHierarchy == false)
        {
            if (gamewinui != null) gamewinui.SetActive(true);
        }
    }
}
