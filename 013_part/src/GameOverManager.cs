/*
 * Component exposing a public ShowGameOver method for other scripts or UI events.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class GameOverManager : MonoBehaviour
{
    public void ShowGameOver()
    {
    }
}
