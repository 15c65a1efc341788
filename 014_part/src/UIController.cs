/*
 * Closes the running application when its public quit method is called.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIController : MonoBehaviour
{
    public void QuitGame()
    {
        // Ignored while playing inside the Unity editor.
        Application.Quit();
    }
}
