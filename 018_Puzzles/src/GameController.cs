using UnityEngine;
using UnityEngine.SceneManagement;

public class GameController : MonoBehaviour
{
    [Header("Configuración")]
    [SerializeField] private string menuScene = "Menu";

    [Header("Victoria")]
    [SerializeField] private GameObject winImage;

    [Header("Teclas")]
    [SerializeField] private KeyCode menuKey = KeyCode.M;
    [SerializeField] private KeyCode restartKey = KeyCode.R;
    [SerializeField] private KeyCode winKey = KeyCode.P; // Prueba de victoria

    private bool gameWon = false;

    void Start()
    {
        Debug.Log("GameController iniciado");
        Debug.Log("Controles: M=Menú, R=Reiniciar, P=Victoria (prueba)");

        // Asegurar que la imagen esté oculta al inicio
        if (winImage != null)
        {
            winImage.SetActive(false);
        }

        // Configurar cursor si estamos en el menú
        if (SceneManager.GetActiveScene().name == menuScene)
        {
            // The cursor is released only when this runs in the menu scene.
            Cursor.visible = true;
            Cursor.lockState = CursorLockMode.None;
        }
    }

    void Update()
    {
        // Cualquier escena: presionar M para ir al menú
        if (Input.GetKeyDown(menuKey))
        {
            GoToMenu();
        }

        // Cualquier escena: presionar R para reiniciar el nivel
        if (Input.GetKeyDown(restartKey))
        {
            RestartLevel();
        }

        // Cualquier escena: presionar P para probar victoria
        if (Input.GetKeyDown(winKey) && !gameWon)
        {
            TriggerWin();
        }
    }

    public void GoToMenu()
    {
        Debug.Log("Yendo al menú: " + menuScene);
        // Resetting timeScale before loading keeps a paused or slowed state from carrying into the
        // loaded scene.
        Time.timeScale = 1f;
        SceneManager.LoadScene(menuScene);
    }

    public void RestartLevel()
    {
        Debug.Log("Reiniciando nivel actual...");
        // Same reset as GoToMenu, since timeScale persists across scene loads.
        Time.timeScale = 1f;

        // Reiniciar la escena actual
        string currentScene = SceneManager.GetActiveScene().name;
        SceneManager.LoadScene(currentScene);
    }

    // Método para llamar cuando el jugador gana (tocar máscara)
    public void TriggerWin()
    {
        // This guard makes repeated calls, from the key or from WinTrigger, show the win only
        // once.
        if (gameWon) return;

        gameWon = true;
        Debug.Log("¡VICTORIA!");

        // Mostrar imagen de victoria
        if (winImage != null)
        {
            winImage.SetActive(true);
            Debug.Log("Imagen de victoria mostrada");
        }

        // Deshabilitar controles del jugador
        DisablePlayerControls();

        // Mensaje en consola
        Debug.Log("Presiona M para ir al menú o R para reiniciar");
    }

    private void DisablePlayerControls()
    {
        // Buscar al jugador por tag
        GameObject player = GameObject.FindGameObjectWithTag("Player");
        if (player != null)
        {
            // Deshabilitar scripts de movimiento del jugador
            MonoBehaviour[] scripts = player.GetComponents<MonoBehaviour>();
            foreach (MonoBehaviour script in scripts)
            {
                // No deshabilitar si es el script Personaje o PlayerHealth
                if (script.GetType() != typeof(Personaje) &&
                    script.GetType() != typeof(PlayerHealth))
                {
                    // Every other MonoBehaviour on the player is disabled, including any
                    // non-movement scripts attached to it.
                    script.enabled = false;
                }
            }

            // Detener movimiento
            Rigidbody rb = player.GetComponent<Rigidbody>();
            if (rb != null)
            {
                rb.linearVelocity = Vector3.zero;
                // Kinematic keeps physics from moving the player again after velocity is cleared.
                rb.isKinematic = true;
            }

            Debug.Log("Controles del jugador deshabilitados");
        }
    }
}
