using DefaultNamespace;
using UnityEngine;

namespace Puzzles
{
    /// <summary>
    /// Panel that reacts when a key is inserted into the treasure box.
    /// </summary>
    public class TreasureBoxPanel : MonoBehaviour
    {
        // vars are referenced in inspector

        public void OnKeyInserted()
        {
        }
    }
}
