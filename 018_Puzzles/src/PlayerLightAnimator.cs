using System;
using UnityEngine;

/// <summary>
/// Animates the player's light object with scaling, movement smoothing, and breathing pulse effect.
/// Supports multiple light levels via upgrade pickups.
/// </summary>
public class PlayerLightAnimator : MonoBehaviour
{
    [Header("References")]
    public Transform player; // Reference to player transform

    [Header("Movement Expansion")]
    public float moveScaleBoost = 0.15f;   // Scale boost when player moves
    public float moveSmoothTime = 0.2f;    // Time to smooth scale changes

    [Header("Breathing Pulse")]
    public float pulseAmplitude = 0.04f;   // Amplitude of breathing pulse
    public float pulseSpeed = 1.5f;        // Speed of breathing pulse

    [Header("Light Levels (Base Scale Multipliers)")]
    public float[] lightLevelMultipliers = new float[] { 1f, 1.25f, 1.6f };

    // Private fields for internal calculations
    private Vector3 baseScale;
    private Vector3 currentScale;
    private Vector3 scaleVelocity;

    private Vector3 lastPlayerPosition;
    private float pulseTimer;

    private int currentLightLevel = 0;

    // Event fired when light level changes
    public static event Action<int> OnLightLevelChanged;

    /// <summary>
    /// Invoked in Start, so only listeners subscribed by then receive level 0; LightLevelUI queries
    /// the level itself for this reason.
    /// </summary>
    private void Start()
    {
        // Store initial scale and initialize current scale
        baseScale = transform.localScale;
        currentScale = baseScale;

        if (player != null)
            lastPlayerPosition = player.position;

        // Notify subscribers of initial level (0)
        OnLightLevelChanged?.Invoke(currentLightLevel);
    }

    private void Update()
    {
        if (!player) return;

        AnimateLight();
    }

    /// <summary>
    /// Increases the player's light level and notifies subscribers.
    /// </summary>
    public void IncreaseLightLevel()
    {
        int prev = currentLightLevel;
        // Clamped to the last index, so with three multipliers the level stops at 2, and extra
        // pickups change nothing and raise no event.
        currentLightLevel = Mathf.Clamp(currentLightLevel + 1, 0, lightLevelMultipliers.Length - 1);

        if (currentLightLevel != prev)
            OnLightLevelChanged?.Invoke(currentLightLevel);
    }
    /// <summary>
    /// Handles scaling animation based on movement and breathing pulse.
    /// Uses SmoothDamp for smooth transition of scale.
    /// </summary>
    private void AnimateLight()
    {
        // Check if the player has moved
        bool isMoving = (player.position - lastPlayerPosition).magnitude > 0.001f;

        // Scale boost when moving
        float moveBoost = isMoving ? moveScaleBoost : 0f;

        // Breathing pulse using sine wave
        pulseTimer += Time.deltaTime * pulseSpeed;
        // The pulse adds ±0.04 to the factor. At level 1 while moving, the target is base × 1.25 ×
        // (1 + 0.15 ± 0.04), roughly 1.39 to 1.49 times base.
        float pulse = Mathf.Sin(pulseTimer) * pulseAmplitude;

        // Current light level multiplier
        float levelMultiplier = lightLevelMultipliers[currentLightLevel];

        // Target scale = base scale * light multiplier * movement boost * breathing pulse
        Vector3 targetScale = baseScale * levelMultiplier * (1f + moveBoost + pulse);

        // Smoothly interpolate current scale towards target using SmoothDamp
        currentScale = Vector3.SmoothDamp(currentScale, targetScale, ref scaleVelocity, moveSmoothTime);

        // Apply the computed scale to the light object
        transform.localScale = currentScale;

        // Update last player position for next frame
        lastPlayerPosition = player.position;
    }

    /// <summary>
    /// Returns the current light level (0-based index).
    /// </summary>
    public int GetCurrentLightLevel()
    {
        return currentLightLevel;
    }
}
