/*
 * Links a PlayerMovement to a stamina bar Image with a smoothing speed.
 */
using UnityEngine;
using UnityEngine.UI;

public class StaminaUI : MonoBehaviour
{
    public PlayerMovement player;
    public Image staminaBar;
    public float smoothSpeed = 8f;
}
