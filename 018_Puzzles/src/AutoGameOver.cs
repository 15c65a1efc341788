/*
 * Shows an assigned game-over image once the player on this object runs out of health or the
 * object is deactivated. Start hides the image and caches the sibling Personaje and PlayerHealth
 * components, Update polls both health values, and OnDisable covers deactivation.
 * ShowGameOverImage then disables this component, which ends the polling.
 */
using UnityEngine;
using UnityEngine.UI;

public class AutoGameOver : MonoBehaviour
{
    public Image gameOverImage;

    private Personaje personaje;
    private PlayerHealth playerHealth;

    void Start()
    {
        personaje = GetComponent<Personaje>();
        playerHealth = GetComponent<PlayerHealth>();

        if (gameOverImage != null)
        {
            gameOverImage.gameObject.SetActive(false);

            Debug.Log("Imagen de Game Over lista (oculta)");
        }
        else
        {
            Debug.LogWarning("No hay imagen asignada en AutoGameOver");
        }
    }

    void Update()
    {
        // Si el player se desactiva, mostrar imagen
        if (!gameObject.activeInHierarchy)
        {
            ShowGameOverImage();
            return;
        }

        // Revisar Personaje y PlayerHealth
        if (
            (personaje != null &&
             personaje.VidaActual <= 0)

            ||

            (playerHealth != null &&
             playerHealth.currentHealth <= 0)
        )
        {
            ShowGameOverImage();
        }
    }

    /// <summary>
    /// OnDisable also runs when ShowGameOverImage sets enabled to false. The object is still active
    /// at that moment, so this check keeps the image from being shown a second time.
    /// </summary>
    void OnDisable()
    {
        // Update does not run on an inactive object, so deactivation is handled here.
        if (!gameObject.activeInHierarchy)
        {
            ShowGameOverImage();
        }
    }

    void ShowGameOverImage()
    {
        if (gameOverImage != null)
        {
            gameOverImage.gameObject.SetActive(true);

            Debug.Log("¡IMAGEN DE GAME OVER ACTIVADA!");
        }
        else
        {
            Debug.LogError("No se puede mostrar imagen - no asignada");
        }

        enabled = false;
    }
}
