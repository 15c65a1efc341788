using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Persistent singleton that the menus and levels ask for scene changes by build index.
/// </summary>
public class GameManager : MonoBehaviour
{
    public static GameManager Instance { get; private set; }

    public void Awake()
    {
        DontDestroyOnLoad(gameObject);
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }
        Instance = this;
    }

    public void ToScene(int id)
    {
        SceneManager.LoadScene(id);
    }
}
