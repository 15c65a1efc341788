/*
 * Links a health bar Image to the smoothing speed used for its changes.
 */
using UnityEngine;
using UnityEngine.UI;

public class HealthUI : MonoBehaviour
{
    public Image healthBar;

    [Header("Smooth Settings")]
    public float smoothSpeed = 8f;
}
