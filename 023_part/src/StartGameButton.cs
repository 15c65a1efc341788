/*
 * Component holding only a scene name string set in the inspector.
 */
using UnityEngine;

public class StartGameButton : MonoBehaviour
{
    public string nextSceneName;
}
