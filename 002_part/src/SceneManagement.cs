/*
 * Button handlers that reload the active scene by name, advance to the next build index, or quit
 * the application.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class SceneManagement : MonoBehaviour
{
    public void RetryCurrentScene()
    {
        Debug.Log("Loading level: " + SceneManager.GetActiveScene().name + " ...");
        SceneManager.LoadScene(SceneManager.GetActiveScene().name);
    }

    public void LoadNextScene()
    {
        // The scene at build index 1 loads index 2.
        SceneManager.LoadScene(SceneManager.GetActiveScene().buildIndex + 1);
    }
    public void OnExitButtonClicked()
    {
        Application.Quit(); // Quit the game
    }
}
