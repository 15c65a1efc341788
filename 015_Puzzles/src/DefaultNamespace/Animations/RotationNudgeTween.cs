using DG.Tweening;
using UnityEngine;

namespace DefaultNamespace.Animations
{
    /// <summary>
    /// The animation give subtle nudge to say hey I'm here referencing PlayStation buttons
    /// </summary>
    public class RotationNudgeTween : MonoBehaviour
    {
        // vars are referenced in inspector

        /// <summary>
        /// Starts nudging animation
        /// </summary>
        public void StartAnimation()
        {

        }
    }
}
