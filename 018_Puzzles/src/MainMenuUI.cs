using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Handles main menu UI actions.
/// </summary>
public class MainMenuUI : MonoBehaviour
{
    public GameObject controlsPanel;

    /// <summary>
    /// Loads the main game scene.
    /// </summary>
    public void StartGame()
    {
        SceneManager.LoadScene("Game");
    }

    /// <summary>
    /// Opens the controls panel.
    /// </summary>
    public void OpenControls()
    {
        controlsPanel.SetActive(true);
    }

    /// <summary>
    /// Closes the controls panel.
    /// </summary>
    public void CloseControls()
    {
        controlsPanel.SetActive(false);
    }

    /// <summary>
    /// Exits the game or stops play mode in the editor.
    /// </summary>
    public void ExitGame()
    {
        Application.Quit();

        // Stops play mode if running in the Unity Editor
        #if UNITY_EDITOR
                    UnityEditor.EditorApplication.isPlaying = false;
        #endif
    }
}
