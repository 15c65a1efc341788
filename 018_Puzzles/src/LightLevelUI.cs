using System.Collections;
using UnityEngine;

/// <summary>
/// Displays mask pieces corresponding to the player's current light level.
/// Each reached level activates its piece, and piece appearance is animated.
/// </summary>
public class LightLevelUI : MonoBehaviour
{
    /// <summary>
    /// Index i of maskPieces shows light level i, so the array order must match
    /// PlayerLightAnimator.lightLevelMultipliers.
    /// </summary>
    [Header("Mask Pieces (Order Matters)")]
    public GameObject[] maskPieces; // Mask pieces that correspond to each light level

    [Header("Animation")]
    public float animDuration = 0.25f;  // How long the pop animation lasts
    public float popScale = 1.25f;      // Overshoot scale for pop effect

    private void OnEnable()
    {
        // Subscribe to light level changes
        PlayerLightAnimator.OnLightLevelChanged += OnLightLevelChanged;
    }

    private void OnDisable()
    {
        // Unsubscribe to prevent errors when this object is disabled
        PlayerLightAnimator.OnLightLevelChanged -= OnLightLevelChanged;
    }

    /// <summary>
    /// Pieces are hidden here, after OnEnable has subscribed, so an event raised earlier in the
    /// same frame may show a piece before it is hidden again.
    /// </summary>
    private void Start()
    {
        // Hide all mask pieces initially
        foreach (var piece in maskPieces)
        {
            piece.SetActive(false);
        }

        // Show the piece corresponding to the player's current light level
        var player = FindObjectOfType<PlayerLightAnimator>();
        if (player != null)
        {
            // Replays the current level, since the player's Start event may fire before this
            // subscribes. Only this level's piece is shown, not lower ones.
            OnLightLevelChanged(player.GetCurrentLightLevel());
        }
    }

    /// <summary>
    /// Called when the player's light level changes.
    /// Activates the corresponding mask piece and plays a pop animation.
    /// </summary>
    /// <param name="level">New light level index</param>
    private void OnLightLevelChanged(int level)
    {
        // Levels outside the array are ignored, so extra light levels simply show no piece.
        if (level < 0 || level >= maskPieces.Length) return;

        GameObject piece = maskPieces[level];
        piece.SetActive(true);                // Activate the new piece
        // A repeated level starts a second coroutine on the same transform, and both write its
        // scale until they finish.
        StartCoroutine(PopIn(piece.transform)); // Play pop animation
    }

    /// <summary>
    /// Coroutine that performs a scale pop-in animation with overshoot.
    /// </summary>
    /// <param name="target">Transform of the mask piece to animate</param>
    /// <returns>IEnumerator for coroutine</returns>
    private IEnumerator PopIn(Transform target)
    {
        Vector3 startScale = Vector3.zero;
        Vector3 overshootScale = Vector3.one * popScale;
        Vector3 endScale = Vector3.one;

        float t = 0f;

        // Phase 1: Grow from zero to overshoot
        target.localScale = startScale;
        while (t < animDuration)
        {
            t += Time.deltaTime;
            // p can exceed 1 on the final frame, and Vector3.Lerp clamps it, so each phase ends
            // exactly at its target. Uses scaled time, so it halts while timeScale is 0.
            float p = t / animDuration;
            target.localScale = Vector3.Lerp(startScale, overshootScale, p);
            yield return null;
        }

        // Phase 2: Settle back to normal scale
        t = 0f;
        while (t < animDuration)
        {
            t += Time.deltaTime;
            float p = t / animDuration;
            target.localScale = Vector3.Lerp(overshootScale, endScale, p);
            yield return null;
        }

        // Guarantees the exact final scale even when animDuration is zero or negative and both
        // loops are skipped.
        target.localScale = endScale;
    }
}
