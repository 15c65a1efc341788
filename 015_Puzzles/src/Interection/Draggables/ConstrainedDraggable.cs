/*
 * Draggable that implements IDraggable directly on a MonoBehaviour instead of going through
 * DraggableBase, so it has no BoxCollider2D requirement.
 */
using UnityEngine;

namespace Interection.Draggables
{
    public class ConstrainedDraggable : MonoBehaviour, IDraggable
    {
        // vars are referenced in inspector

        #region IDraggable

        public void OnDragStart()
        {
        }

        public void OnDrag(Vector2 position)
        {
             
        }

        public void OnDragEnd()
        {

        }
        
        #endregion
        
        #region Utilities

        #endregion
    }
}
