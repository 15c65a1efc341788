using UnityEngine;
using UnityEngine.UI;

public class GameOverDetector : MonoBehaviour
{
    public Image gameOverImage;
    public GameObject player; // Asignar el player manualmente

    void Start()
    {
        // Asegurarse de que la imagen esté oculta
        if (gameOverImage != null)
        {
            gameOverImage.gameObject.SetActive(false);
        }

        // Si no se asignó player manualmente, buscarlo por tag
        if (player == null)
        {
            // A tag lookup only finds active objects, so the player must be active when Start
            // runs.
            player = GameObject.FindGameObjectWithTag("Player");
        }
    }

    void Update()
    {
        // Si el player está asignado y se desactiva
        if (player != null)
        {
            // Verificar si el player ha sido desactivado
            if (!player.activeInHierarchy)
            {
                // This is watched from another object because an inactive player's own scripts no
                // longer update.
                ShowGameOver();
                // Deshabilitar este script para que no se ejecute más
                enabled = false;
            }
        }
    }

    void ShowGameOver()
    {
        if (gameOverImage != null)
        {
            gameOverImage.gameObject.SetActive(true);
            Debug.Log("¡GAME OVER! Imagen mostrada.");
        }
    }
}
