using UnityEngine;

namespace DefaultNamespace
{
    /// <summary>
    /// Padlock with appear and break animations.
    /// </summary>
    public class Padlock : MonoBehaviour
    {
        // vars are referenced in inspector
        //Public methods

        public void StartBreakAnimation()
        {

        }

        ///<summary>
        /// Reveals the padlock with animation.
        /// </summary>
        public void StartAppearAnimation()
        {
        }
    }
}
