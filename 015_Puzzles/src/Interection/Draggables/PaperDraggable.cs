/*
 * Draggable paper that implements IDraggable directly, without DraggableBase's BoxCollider2D
 * requirement, and has an OnCleared event that passes the paper to listeners.
 */
using System;
using UnityEngine;

namespace Interection.Draggables
{
    public class PaperDraggable : MonoBehaviour, IDraggable
    {
        // vars are referenced in inspector

        public event Action<PaperDraggable> OnCleared;

        #region IDraggable

        public void OnDragStart()
        {
        }

        public void OnDrag(Vector2 position) { }

        public void OnDragEnd() { }


        #endregion
    }
}
