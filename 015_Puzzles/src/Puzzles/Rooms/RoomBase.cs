/*
 * Abstract room whose subclasses each name their RoomState and expose a Holder object. SetShow
 * forwards its flag to the virtual OnRoomSetShow hook, which does nothing unless a subclass
 * overrides it.
 */
using UnityEngine;
using DG.Tweening;
using SyleliaF10.Utilities;
using UnityEditor.Rendering;

namespace Puzzles.Rooms
{
    public abstract class RoomBase : MonoBehaviour
    {
        // vars are referenced in inspector

        public abstract RoomState RoomState { get; }

        public GameObject Holder { get; }

        public void SetShow(bool show)
        {
            OnRoomSetShow(show);
        }

        #region Transition Animation

        #endregion

        #region Callbacks

        protected virtual void OnRoomSetShow(bool show)
        {

        }

        #endregion
    }
}
