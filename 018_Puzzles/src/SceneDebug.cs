/*
 * Logs the active scene's name each time this component is enabled.
 */
using UnityEngine;

public class SceneDebug : MonoBehaviour
{
    void OnEnable()
    {
        Debug.Log("Escena ACTIVA: " +
            UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
    }
}
