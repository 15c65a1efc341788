using UnityEngine;

public class WinTrigger : MonoBehaviour
{
    private void OnTriggerEnter(Collider other)
    {
        if (other.CompareTag("Player"))
        {
            // Llamar el evento de victoria
            Debug.Log("¡Máscara de victoria recogida!");

            // Buscar GameController y llamar método Win
            GameController gameController = Object.FindObjectOfType<GameController>();
            if (gameController != null)
            {
                // TriggerWin has its own repeat guard. It also disables other player scripts, with
                // exceptions for Personaje and PlayerHealth.
                gameController.TriggerWin();
            }
            else
            {
                // Without a GameController, no win image is shown. Only logging and the player
                // disable happen.
                Debug.LogWarning("GameController no encontrado. Usando método directo.");

                // Mensaje de victoria en consola
                Debug.Log("¡VICTORIA! Presiona M para menú o R para reiniciar");

                // Deshabilitar al jugador
                DisablePlayer(other.gameObject);
            }

            // Desactivar la máscara (ya recogida)
            gameObject.SetActive(false);
        }
    }

    private void DisablePlayer(GameObject player)
    {
        // Deshabilitar scripts comunes de movimiento
        MonoBehaviour[] scripts = player.GetComponents<MonoBehaviour>();
        foreach (MonoBehaviour script in scripts)
        {
            // This matches on type name substrings, so any script with Movement, Controller or
            // Input in its name is disabled, e.g. EntityMovement2_5D.
            if (script.GetType().Name.Contains("Movement") ||
                script.GetType().Name.Contains("Controller") ||
                script.GetType().Name.Contains("Input"))
            {
                script.enabled = false;
            }
        }

        // Detener movimiento físico
        Rigidbody rb = player.GetComponent<Rigidbody>();
        if (rb != null)
        {
            rb.linearVelocity = Vector3.zero;
            // Kinematic keeps physics from moving the player after velocity is cleared.
            rb.isKinematic = true;
        }
    }
}
