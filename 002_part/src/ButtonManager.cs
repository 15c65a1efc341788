using UnityEngine;
using UnityEngine.UI;

public class ButtonManager : MonoBehaviour
{
    /// <summary>
    /// Pairs by index: buttons[i] is meant to go with options[i].
    /// </summary>
    public GameObject[] buttons; // Array to hold all buttons
    public GameObject[] options; // Array to hold the corresponding options to activate

}
