/*
 * Turns this object each frame so its forward axis points along the line from the camera to the
 * object, rotating only around the vertical axis.
 */
using UnityEngine;

public class Billboard : MonoBehaviour
{
    Camera cam;

    void Start()
    {
        cam = Camera.main;
    }

    void LateUpdate()
    {
        if (cam == null) return;

        Vector3 direction = transform.position - cam.transform.position;
        direction.y = 0;

        transform.rotation = Quaternion.LookRotation(direction);
    }
}
