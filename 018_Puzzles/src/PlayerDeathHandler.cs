/*
 * Watches the Personaje and PlayerHealth on this object and asks a GameOverManager to show its
 * game-over image when either health value reaches zero or below. It then disables itself so
 * Update stops polling. Die lets other code force the same path.
 */
using UnityEngine;

public class PlayerDeathHandler : MonoBehaviour
{
    [Header("Referencias")]
    [SerializeField] private GameOverManager gameOverManager;

    private Personaje personaje;
    private PlayerHealth playerHealth;

    void Start()
    {
        personaje = GetComponent<Personaje>();
        playerHealth = GetComponent<PlayerHealth>();

        if (gameOverManager == null)
        {
            gameOverManager = Object.FindObjectOfType<GameOverManager>();
        }

        // A manager created here has no image assigned, so its ShowGameOver only logs a warning.
        if (gameOverManager == null)
        {
            Debug.LogWarning("GameOverManager no encontrado. Creando uno...");

            GameObject managerObj = new GameObject("GameOverManager");

            gameOverManager =
                managerObj.AddComponent<GameOverManager>();
        }

        Debug.Log("PlayerDeathHandler iniciado");
    }

    void Update()
    {
        if (personaje != null &&
            personaje.VidaActual <= 0)
        {
            TriggerGameOver("Máscara destruida");
        }

        if (playerHealth != null &&
            playerHealth.currentHealth <= 0)
        {
            TriggerGameOver("Salud agotada");
        }
    }

    private void TriggerGameOver(string reason)
    {
        Debug.Log("Game Over: " + reason);

        if (gameOverManager != null)
        {
            gameOverManager.ShowGameOver();
        }
        else
        {
            Debug.LogError(
                "No hay GameOverManager para mostrar Game Over!"
            );

            Debug.Log(
                "¡GAME OVER! Presiona R para reiniciar o M para menú"
            );
        }

        enabled = false;
    }

    /// <summary>
    /// Disabling this component only stops Update. Die can still be called afterwards and will run
    /// TriggerGameOver again.
    /// </summary>
    public void Die()
    {
        TriggerGameOver("Muerte forzada");
    }
}
