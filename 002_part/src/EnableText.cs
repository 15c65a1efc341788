using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class EnableText : MonoBehaviour
{
    public TMP_Text textToEnable; // Assign the text to enable in the Inspector
    /// <summary>
    /// Fields are only set from the Inspector.
    /// </summary>
    public Button yourButton; // Reference to the button, either assigned in the Inspector or dynamically
 
}
