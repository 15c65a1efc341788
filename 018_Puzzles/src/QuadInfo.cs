/*
 * Holds the text that the click handler shows in a quad's info panel.
 */
using UnityEngine;

public class QuadInfo : MonoBehaviour
{
    [TextArea(2, 5)]
    public string displayText;
}
