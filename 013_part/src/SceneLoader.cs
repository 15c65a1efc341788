/*
 * Exposes a public static Instance field and a method that loads a scene by name.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class SceneLoader : MonoBehaviour
{
    public static SceneLoader Instance;

    public void LoadScene(string sceneName)
    {
    }
}
