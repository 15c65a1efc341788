/*
 * Scales a light from a list of per-level multipliers. Start records the original scale and
 * applies the first level. Update widens the target scale with the player's horizontal speed, adds
 * a sine breathing pulse and eases toward the result by SmoothDamp. IncreaseLightLevel moves to
 * the next multiplier, and a static event reports the level index.
 */
using System;
using UnityEngine;

public class PlayerLightAnimator : MonoBehaviour
{
    [Header("References")]
    public Transform player;

    [Header("Light Levels (Base Scale Multipliers)")]
    public float[] lightLevelMultipliers;

    [Header("Movement Expansion")]
    public float moveScaleBoost = 0.15f;
    public float moveSmoothTime = 0.15f;

    [Header("Breathing Pulse")]
    public float pulseAmplitude = 0.05f;
    public float pulseSpeed = 2f;

    /// <summary>
    /// Start reads index 0, so lightLevelMultipliers needs at least one entry.
    /// </summary>
    private int currentLevelIndex = 0;
    private float baseScaleMultiplier;

    private Vector3 velocity;
    private Vector3 baseScale;
    /// <summary>
    /// The scale before any multiplier. Each level is computed from this scale, so multipliers do
    /// not stack.
    /// </summary>
    private Vector3 originalScale;

    public static event Action<int> OnLightLevelChanged;

    void Start()
    {
        baseScale = transform.localScale;
        originalScale = baseScale;

        // Initialize from first level
        baseScaleMultiplier = lightLevelMultipliers[currentLevelIndex];
        baseScale *= baseScaleMultiplier;

        OnLightLevelChanged?.Invoke(currentLevelIndex);
    }

    void Update()
    {
        if (player == null)
            return;

        // ===== MOVEMENT EXPANSION =====
        Transform playerParent = player.transform.parent;
        Vector3 targetScale = baseScale;

        if (playerParent != null)
        {
            float horizontalVelocity =
                Mathf.Abs(player.GetComponent<Rigidbody2D>().linearVelocity.x);

            // Speed is normalized against 5 units per second. For example, 2.5 gives 0.5, and with
            // a moveScaleBoost of 0.15 the target grows by 7.5%.
            float normalizedVelocity =
                Mathf.Clamp01(horizontalVelocity / 5f);

            targetScale *= (1f + normalizedVelocity * moveScaleBoost);
        }

        // ===== CONTINUOUS BREATHING (ALWAYS RUNNING) =====
        float breathOffset =
            1f + (Mathf.Sin(Time.time * pulseSpeed) * pulseAmplitude);

        // With an amplitude of 0.05, the pulse swings the scale between 0.95 and 1.05 of the
        // target.
        Vector3 finalScale = targetScale * breathOffset;

        transform.localScale = Vector3.SmoothDamp(
            transform.localScale,
            finalScale,
            ref velocity,
            moveSmoothTime
        );
    }

    public void IncreaseLightLevel()
    {
        // At the last level the call returns without raising the event.
        if (currentLevelIndex >= lightLevelMultipliers.Length - 1)
            return;

        currentLevelIndex++;

        baseScaleMultiplier =
            lightLevelMultipliers[currentLevelIndex];

        baseScale = originalScale;
        baseScale *= baseScaleMultiplier;

        OnLightLevelChanged?.Invoke(currentLevelIndex);
    }
    public int GetCurrentLightLevel()
    {
        return currentLevelIndex;
    }
}
