using UnityEngine;

namespace Valve.VR.InteractionSystem
{
    /// <summary>
    /// Glove setup: which layers count as touches and how big the finger and wrist colliders are.
    /// </summary>
    public class Dravavik_Haptics : MonoBehaviour
    {
        /// Mask to select which layers we should look for collisions.
        public LayerMask layerMask;

        public float SizeColliderFingers = 0.005f;
        public float SizeColliderWrist = 0.010f;

        /// <summary>
        /// When true, colliders are drawn for debugging.
        /// </summary>
        public bool ShowColliders = false;
    }
}
