/*
 * Holds a multi-line dialogue string, edited in a 3–6 line text area.
 */
using UnityEngine;

public class DialogueZone : MonoBehaviour
{
    [TextArea(3, 6)]
    public string dialogueText;
}
