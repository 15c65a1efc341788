/*
 * Component with public restart, menu and win methods that UI buttons can bind to.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class GameController : MonoBehaviour
{
    public void RestartLevel()
    {

    }

    public void GoToMenu()
    {

    }

    public void TriggerWin()
    {

    }
}
