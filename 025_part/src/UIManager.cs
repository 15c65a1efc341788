/*
 * Button handlers for the pause and death panels. Resume hides the pause panel and restores time.
 * Both restart methods reload the active scene with the restart flag set, and MainMenu loads the
 * menu scene with the flag cleared.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public partial class UIManager : MonoBehaviour
{
    [Header("Panels")]
    public GameObject pausePanel;
    public GameObject deathPanel;

    public void Resume()
    {
        pausePanel.SetActive(false);
        Time.timeScale = 1f;
    }

    public void Restart()
    {
        // Time.timeScale is global and stays set across scene loads, so it is reset to 1 before
        // loading.
        Time.timeScale = 1f; // ALWAYS reset first
        GameState.IsRestart = true;
        SceneManager.LoadScene(SceneManager.GetActiveScene().name);
    }

    public void RestartFromCheckpoint()
    {
        Time.timeScale = 1f; // ALWAYS reset first
        GameState.IsRestart = true;
        SceneManager.LoadScene(SceneManager.GetActiveScene().name);
    }

    public void MainMenu()
    {
        Time.timeScale = 1f;
        GameState.IsRestart = false;
        SceneManager.LoadScene("MainMenu");
    }
}
