using System.Runtime.CompilerServices;
using UnityEngine;

public class GameManager : MonoBehaviour
{
    public GameObject player;
    public GameObject background;
    private static GameManager instance;
    public int sceneToReload;
    public Transform[] respawnPosition;
    public int nextLevel;

    //Singleton with public reference so I can add it in all the scenes and avoid losing references
    public static GameManager Instance
    {
        get
        {
            if (instance == null)
            {
                instance = GameObject.FindObjectOfType<GameManager>();
                // Returns null when absent, so callers dereferencing it will throw.
                if (instance == null)
                {
                    Debug.LogError("GameManager not found in scene");
                    return null;
                }
            }
            return instance;
        }
    }

    /// <summary>
    /// Loads by build index, so nextLevel must be a valid index in build settings.
    /// </summary>
    public void LoadNextScene()
    {
        UnityEngine.SceneManagement.SceneManager.LoadScene(nextLevel);
    }
}
