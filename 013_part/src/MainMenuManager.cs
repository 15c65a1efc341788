using UnityEngine;
using UnityEngine.SceneManagement;

public class MainMenuManager : MonoBehaviour
{
    // Método que se ejecuta al presionar el botón "Comenzar"
    public void StartGame()
    {
    }

    public void ShowCredits()
    {
    }

    public void HideCredits()
    {

    }

    // Método que se ejecuta al presionar el botón "Salir"
    public void ExitGame()
    {

    }
}
