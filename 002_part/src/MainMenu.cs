using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class MainMenu : MonoBehaviour
{
    /// <summary>
    /// Both panels must be assigned in the Inspector; every handler below dereferences them without
    /// a null check.
    /// </summary>
    public GameObject confirmationPanel; // Panel for the first confirmation
    public GameObject secondConfirmationPanel; // Panel for the second confirmation

    public void OnPlayButtonClicked()
    {
        confirmationPanel.SetActive(true); // Show the first confirmation panel
    }

    /// <summary>
    /// Both branches hide the panel; only a confirmed answer loads the scene, which must be in the
    /// build settings by that exact name.
    /// </summary>
    public void OnFirstConfirmation(bool isConfirmed)
    {
        if (isConfirmed)
        {
            confirmationPanel.SetActive(false); // Hide confirmation panel
            SceneManager.LoadScene("CircleBalloonGame"); // Load the game scene
        }
        else
        {
            confirmationPanel.SetActive(false); // Hide confirmation panel if user cancels
        }
    }

    /// <summary>
    /// Application.Quit has no effect in the Editor, so a confirmed answer there only hides the
    /// panel.
    /// </summary>
    public void OnSecondConfirmation(bool isConfirmed)
    {
        if (isConfirmed)
        {
            secondConfirmationPanel.SetActive(false); // Hide second confirmation panel
            Application.Quit(); // Quit the game
        }
        else
        {
            secondConfirmationPanel.SetActive(false); // Hide second panel and return to main menu
        }
    }

    public void OnExitButtonClicked()
    {
        secondConfirmationPanel.SetActive(true); // Show second confirmation panel
    }
}
