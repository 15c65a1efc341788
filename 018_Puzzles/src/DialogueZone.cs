using UnityEngine;

/// <summary>
/// Displays dialogue when the player enters a trigger zone.
/// Can only trigger once unless manually reset.
/// </summary>
public class DialogueZone : MonoBehaviour
{
    [TextArea(3, 6)]
    public string dialogueText; // Text shown in the dialogue box
    /// <summary>
    /// Never cleared in this class, so the zone shows its text once per instance lifetime.
    /// </summary>
    private bool hasTriggered;  // Prevents repeated triggering

    /// <summary>
    /// Triggered when an object enters the zone.
    /// </summary>
    /// <param name="other">The collider that entered the zone</param>
    private void OnTriggerEnter2D(Collider2D other)
    {
        if (hasTriggered) return; // Only allow once
        if (!other.CompareTag("Player")) return;

        DialogueUI.Instance.ShowDialogue(dialogueText);
        hasTriggered = true;
    }

    /// <summary>
    /// Triggered when an object exits the zone.
    /// Hides the dialogue box if it was shown.
    /// </summary>
    /// <param name="other">The collider that exited the zone</param>
    private void OnTriggerExit2D(Collider2D other)
    {
        if (!other.CompareTag("Player")) return;

        // Runs on every player exit, even after the single showing, so leaving any zone hides
        // whatever dialogue is open.
        DialogueUI.Instance.HideDialogue();
    }
}
