/*
 * Shows an assigned panel, reloads the active scene by its name, or loads the scene that follows
 * it in build order.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class OutcomeManager : MonoBehaviour
{
    public GameObject panel;
    public void EnableUIPanel()
    {
        panel.SetActive(true);
    }
    public void retry()
    {
        Debug.Log("Loading level: " + SceneManager.GetActiveScene().name + " ...");
        SceneManager.LoadScene(SceneManager.GetActiveScene().name);
    }
    public void next()
    {
        // For example, from build index 2 this loads index 3.
        SceneManager.LoadScene(SceneManager.GetActiveScene().buildIndex + 1);
    }
}
