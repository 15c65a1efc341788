/*
 * Registers a click listener on the attached UI Button that quits the application.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class QuitButton : MonoBehaviour
{
   

    void Start()
    {
       
        GetComponent<Button>().onClick.AddListener(QuitGame);
    }

    void QuitGame()
    {
        
        Application.Quit();
    }
}
