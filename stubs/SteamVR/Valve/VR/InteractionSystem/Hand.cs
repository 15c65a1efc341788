// Stand-in for the SteamVR plug-in's Hand (Valve.VR.InteractionSystem): a tracked hand component. No device is driven:
// each haptic pulse asked for is kept in Pulses and logged.
using System.Collections.Generic;
using UnityEngine;

namespace Valve.VR.InteractionSystem
{
    public class Hand : MonoBehaviour
    {
        /// <summary>The hand's bones; null until the caller attaches one, as before tracking starts.</summary>
        public HandSkeleton skeleton;

        /// <summary>Every pulse asked for: duration, frequency, amplitude.</summary>
        public readonly List<Vector3> Pulses = new List<Vector3>();

        public void TriggerHapticPulse(float duration, float frequency, float amplitude)
        {
            Pulses.Add(new Vector3(duration, frequency, amplitude));
            Debug.Log($"Haptic pulse on {name}: duration {duration}, frequency {frequency}, amplitude {amplitude}");
        }
    }
}
