/*
 * Main menu button handlers: quit the game, open the level list, or load levels by build index.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
public class MenuCanvas : MonoBehaviour
{
    [SerializeField] private GameObject levelsUi;
    public void quitGame()
    {
        Application.Quit();
    }
    public void levelOne()
    {
        // The argument is the scene's build index, so the levels must stay at indices 1 to 3 in
        // the build settings.
        SceneManager.LoadScene(1);
    }
    public void levelTwo()
    {
        SceneManager.LoadScene(2);
    }
    public void levelThree()
    {
        SceneManager.LoadScene(3);
    }
    public void PlayButton()
    {
        if(levelsUi != null) levelsUi.SetActive(true);
    }
}
