/*
 * A dialogue panel with a static Instance. Awake assigns it, so the last instance to wake replaces
 * any earlier one. ShowDialogue turns the panel on and sets its text, and HideDialogue turns the
 * panel off.
 */
using UnityEngine;
using TMPro;

public class DialogueUI : MonoBehaviour
{
    public static DialogueUI Instance;

    public GameObject panel;
    public TextMeshProUGUI dialogueText;

    private void Awake()
    {
        Instance = this;
    }

    public void ShowDialogue(string text)
    {
        panel.SetActive(true);
        dialogueText.text = text;
    }

    public void HideDialogue()
    {
        panel.SetActive(false);
    }
}
