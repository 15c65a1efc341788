/*
 * Deactivates its own GameObject whenever disabled, so reactivating the parent leaves it inactive.
 */
using UnityEngine;

namespace Interection
{
    public class DisableOnParentDisable : MonoBehaviour
    {
        void OnDisable()
        {
            gameObject.SetActive(false);
        }
    }
}
