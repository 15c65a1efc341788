/*
 * OnClick replaces the current scene with the scene at build index 10.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Events;
public class Reaccionarconobjetos : MonoBehaviour
{
    public UnityEvent onClickEvent;

    public void OnClick()
    {
        SceneManager.LoadScene(10);
    }
}
