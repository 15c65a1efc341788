using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public partial class GameManager : MonoBehaviour
{
    /// <summary>
    /// Any script can read the shared instance, but only GameManager can assign it.
    /// </summary>
    public static GameManager Instance { get; private set; }

    [SerializeField] private Text textoVictoria;

    /// <summary>
    /// Shows the victory message in the given colour on the victory text.
    /// </summary>
    public void MostrarVictoria(string mensaje, Color color)
    {
        textoVictoria.text = mensaje;
        textoVictoria.color = color;
        textoVictoria.gameObject.SetActive(true);
    }

    /// <summary>
    /// Loads the scene after the active one in the build list.
    /// </summary>
    public void CargarSiguienteNivel()
    {
        SceneManager.LoadScene(SceneManager.GetActiveScene().buildIndex + 1);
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
