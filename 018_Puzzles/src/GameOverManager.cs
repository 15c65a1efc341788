using UnityEngine;
using UnityEngine.UI;

public class GameOverManager : MonoBehaviour
{
    [Header("Imagen de Game Over")]
    [SerializeField] private Image gameOverImage;

    void Start()
    {
        // Asegurarse de que la imagen esté oculta al inicio
        if (gameOverImage != null)
        {
            // Hidden at start. ShowGameOver is the only place here that shows it.
            gameOverImage.gameObject.SetActive(false);
        }
    }

    // Método principal - llamar cuando el player muere
    public void ShowGameOver()
    {
        // Repeated calls just re-activate the same image.
        Debug.Log("Mostrando imagen de Game Over");

        if (gameOverImage != null)
        {
            gameOverImage.gameObject.SetActive(true);
            Debug.Log("Imagen activada");
        }
        else
        {
            Debug.LogWarning("No hay imagen asignada en GameOverManager");
        }
    }
}
