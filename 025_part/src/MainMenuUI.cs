/*
 * Main menu button handlers. Start clears the restart flag and then loads Level01. Other buttons
 * show or hide the controls panel, and Exit calls Application.Quit, which has no effect in the
 * editor.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class MainMenuUI : MonoBehaviour
{
    public GameObject controlsPanel;

    public void StartGame()
    {
        GameState.IsRestart = false; // fresh run
        SceneManager.LoadScene("Level01");
    }

    public void OpenControls()
    {
        controlsPanel.SetActive(true);
    }

    public void CloseControls()
    {
        controlsPanel.SetActive(false);
    }

    public void ExitGame()
    {
        Application.Quit();
    }
}
