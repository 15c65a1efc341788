/*
 * Writes each Aim input Vector2 directly into the aim transform's local position.
 */
using UnityEngine;
using UnityEngine.InputSystem;

public class Shooting : MonoBehaviour
{
    enum Controller
    {
        WASDMouse,
        Controller
    }

    public Transform aim;
    public void Aim(InputAction.CallbackContext context)
    {
        aim.localPosition = context.ReadValue<Vector2>();
    }
}
