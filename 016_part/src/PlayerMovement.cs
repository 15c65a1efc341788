/*
 * Input System callbacks drive the player. Move ignores input that falls inside analogDeadZone on
 * both axes and otherwise turns the player toward the aim. Shoot spawns a bullet at
 * bulletSpawnPoint with that point's rotation.
 */
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.InputSystem;
using static UnityEngine.UI.GridLayoutGroup;
using Input = UnityEngine.Input;


public class PlayerMovement : MonoBehaviour
{
    public float reloadTime;
    public Rigidbody2D rb;
    public float thrust;
    public Vector2 dir;
    public Vector2 controllerDir;
    public Transform aim;
    public Transform bulletSpawnPoint;
    public Vector2 aimDirection;
    public float analogDeadZone;
    public GameObject bulletGO;

    public PlayerHealth health;

    public void Move(InputAction.CallbackContext context)
    {
        Vector2 v2 = context.ReadValue<Vector2>();

        if (Mathf.Abs(v2.y) < analogDeadZone && Mathf.Abs(v2.x) < analogDeadZone)
        {
            dir = Vector3.zero;
            return;
        }

        // The direction comes from the legacy Horizontal and Vertical axes rather than the context
        // value, and it is normalized, so (1,1) becomes about (0.707, 0.707).
        dir = new Vector2(Input.GetAxisRaw("Horizontal"), Input.GetAxisRaw("Vertical")).normalized;

        UpdateRotation();
    }

    public void UpdateRotation()
    {
        // The player's position is converted to screen space and compared with aim.position, which
        // this code treats as a screen-space point.
        Vector2 pl = UnityEngine.Camera.main.WorldToScreenPoint(transform.position);
        Vector2 targetPosition = (aim.position);
        aimDirection = (targetPosition - pl).normalized;
        float angle = Mathf.Atan2(aimDirection.x, aimDirection.y) * Mathf.Rad2Deg;
        transform.rotation = Quaternion.Euler(new Vector3(0, 0, -angle));
    }

    public void Shoot(InputAction.CallbackContext context)
    {
        // Any callback whose value reads as released spawns nothing.
        if (!(context.ReadValueAsButton())) return;
        SpawnBullet();
    }


    public void SpawnBullet()
    {
        Instantiate(bulletGO, bulletSpawnPoint.transform.position, bulletSpawnPoint.transform.rotation);
    }
}
