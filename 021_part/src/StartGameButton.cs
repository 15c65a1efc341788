/*
 * Component that stores one scene name in an inspector field.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class StartGameButton : MonoBehaviour
{
    public string nextSceneName;
}
