/*
 * Exposes one call that takes a room state and a flag to enable or disable its mask.
 */
using SyleliaF10.Utilities;
using UnityEngine;

namespace DefaultNamespace
{
    public class MasksManager : MonoBehaviour
    {
        public void SetMaskEnabled(RoomState roomState, bool enable)
        {
        }
    }
}
