/*
 * Loads the scene named nextSceneName when the attached UI Button is clicked; the listener is
 * registered in Start.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class StartGameButton : MonoBehaviour
{
    public string nextSceneName = "SampleScene";

    void Start()
    {
       
        GetComponent<Button>().onClick.AddListener(StartGame);
    }

    void StartGame()
    {
        
        SceneManager.LoadScene(nextSceneName);
    }
}
