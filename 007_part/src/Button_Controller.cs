using UnityEngine;

public class Button_Controller : MonoBehaviour
{
    /// <summary>
    /// Sprite shown while the key is not held.
    /// </summary>
    public Sprite defaultImage;
    public Sprite pressedImage;
    /// <summary>
    /// Should match the keyToPress of the notes this button hits.
    /// </summary>
    public KeyCode keyToPress; // tecla a ser pressionada
}
