/*
 * Holds the haptic settings for one touchable object, and Dravavik_Haptics reads them from any
 * overlapped GameObject that carries this component. There is one effect for first contact and one
 * for continued stroking. Two thresholds, a distance and a time interval, decide when the stroke
 * effect fires again.
 */
using UnityEngine;

public class Dravavik_Haptic_Material : MonoBehaviour
{
   

    /// <summary>
    /// At zero or below, the time-based repeat is switched off, so only movement beyond
    /// DistanceToRepeatStrokeEffect can fire the stroke effect again.
    /// </summary>
    public float TimeIntervalToRepeatStrokeEffect;

    public Vibro_Effect VibrationWhenTouch = Vibro_Effect.VibroTickWeak;

    public Vibro_Effect VibrationWhenStroke = Vibro_Effect.VibroPulsingNormal;

    /// <summary>
    /// This is compared against how far the object has shifted relative to the touching bone since
    /// that bone's last pulse.
    /// </summary>
    public float DistanceToRepeatStrokeEffect = 0.02f;


    /// <summary>
    /// Each member's integer value goes unchanged as the last argument of Hand.TriggerHapticPulse;
    /// VibroNone skips the pulse entirely.
    /// </summary>
    public enum Vibro_Effect
    {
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
