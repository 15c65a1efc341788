using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class GameManager : MonoBehaviour
{
    /// <summary>
    /// Any script can read the shared instance, but only GameManager can assign it.
    /// </summary>
    public static GameManager Instance { get; private set; }

    public void MostrarVictoria(string mensaje, Color color)
    {
    }

    public void CargarSiguienteNivel()
    {
    }

    public void CargarNivelPorNombre(string nombreNivel)
    {

    }

    public void ReiniciarNivel()
    {

    }

    public void VolverAlMenu()
    {

    }

    public void SalirDelJuego()
    {

    }

    public void LoadMainMenu()
    {

    }

    public void RestartGame()
    {

    }

    public void GameOver()
    {

    }
}
