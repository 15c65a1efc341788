/*
 * Eases the camera toward the target's position plus a fixed offset.
 */
using UnityEngine;

public class CameraFollow : MonoBehaviour
{
    [SerializeField] private Transform target;

    [SerializeField] private Vector3 offset = new Vector3(0f, 8f, -8f);
    [SerializeField] private float smoothSpeed = 5f;

void LateUpdate()
{
    if (target == null) return;

    Vector3 desiredPosition = target.position + offset;

    // The blend factor is smoothSpeed times the frame time: 5 × 0.02 s gives 0.1, which closes 10%
    // of the remaining gap each frame.
    transform.position = Vector3.Lerp(
        transform.position,
        desiredPosition,
        smoothSpeed * Time.deltaTime
    );
}
}
