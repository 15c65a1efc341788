/*
 * Stores per-object haptic settings that are set in the Unity inspector: the vibration effect for
 * touch, the effect for stroke, and a distance and a time interval for repeating the stroke
 * effect. The class has no behaviour of its own; it only holds these values and defines the effect
 * enumeration.
 */
using UnityEngine;
using Valve.VR.InteractionSystem;
using static UnityEngine.GraphicsBuffer;



public class Dravavik_Haptic_Material : MonoBehaviour
{
    [SerializeField]
    public Vibro_Effect VibrationWhenTouch;

    [SerializeField]
    public Vibro_Effect VibrationWhenStroke;  // ej. Dravavik_Haptic_Material.Vibro_Effect.VibroLongBuzzStrong;

    /// <summary>
    /// Defaults to 30; the unit depends on the code that reads this value.
    /// </summary>
    [SerializeField]
    public float DistanceToRepeatStrokeEffect = 30f;

    /// <summary>
    /// Defaults to 1.
    /// </summary>
    [SerializeField]
    public float TimeIntervalToRepeatStrokeEffect = 1f;

    /// <summary>
    /// Every member has an explicit integer value, so reordering members leaves their numeric
    /// values unchanged. The values are not contiguous.
    /// </summary>
    public enum Vibro_Effect
    {
        /// <summary>
        /// Zero is also the C# default for an unassigned enum field, so both effect fields start as
        /// VibroNone.
        /// </summary>
        VibroNone = 0,
        VibroLongBuzzStrong = 58,
        VibroLongBuzzNormal = 69,
        VibroLongBuzzWeak = 64,
        VibroMediumBuzzStrong = 47,
        VibroMediumBuzzNormal = 50,
        VibroMediumBuzzWeak = 51,
        VibroShortBuzzStrong = 7,
        VibroShortBuzzNormal = 8,
        VibroShortBuzzWeak = 9,
        VibroClickStrong = 17,
        VibroClickNormal = 19,
        VibroClickWeak = 20,
        VibroTickStrong = 4,
        VibroTickNormal = 5,
        VibroTickWeak = 6,
        VibroLongDblClickStrong = 10,
        VibroLongDblClickWeak = 11,
        VibroNormalDblClickStrong = 27,
        VibroNormalDblClickWeak = 30,
        VibroShortDblClickStrong = 34,
        VibroShortDblClickWeak = 36,
        VibroPulsingSlow = 52,
        VibroPulsingNormal = 54,
        VibroPulsingFast = 56,
        VibroTripleClick = 12,
        VibroSlowRampUp = 82,
        VibroSlowRampDn = 70,
        VibroNormalRampUp = 84,
        VibroNormalRampDn = 72,
        VibroFastRampUp = 86,
        VibroFastRampDn = 74,
        Vibro_750_ms_Alert = 15,
        Vibro_1000_ms_Alert = 16
    }
}
