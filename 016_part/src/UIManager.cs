/*
 * Finds the scene's UIManager on first access and caches it, exposing the damageFX image.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIManager : MonoBehaviour
{
    private static UIManager instance;
    public Image damageFX;
    public static UIManager Instance
    {
        get
        {
            if (instance == null)
            {
                instance = GameObject.FindObjectOfType<UIManager>();
                // If none exists, it logs an error and returns null, and it searches again on the
                // next access.
                if (instance == null)
                {
                    Debug.LogError("UIManager not found in scene");
                    return null;
                }
            }
            return instance;
        }
    }
}
