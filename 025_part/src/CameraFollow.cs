/*
 * Inspector settings for a camera that follows a target Transform and reads a PlayerMovement: a
 * follow smoothing time, look-ahead distance and smoothing, a vertical offset, separate normal and
 * climbing zoom sizes, and a delayed landing shake.
 */
using UnityEngine;

public class CameraFollow : MonoBehaviour
{
    [Header("Target")]
    public Transform target;
    public PlayerMovement player;

    [Header("Follow Settings")]
    public float smoothTime = 0.25f;

    [Header("Look Ahead")]
    public float lookAheadDistance = 1.5f;
    public float lookAheadSmoothTime = 0.3f;

    [Header("Vertical Bias")]
    public float verticalOffset = -0.75f;

    [Header("Zoom Settings")]
    public float normalZoom = 5f;
    public float climbZoom = 6f;
    public float zoomSmoothTime = 0.3f;

    [Header("Landing Shake")]
    public float shakeDelay = 0.1f;
    public float shakeDuration = 0.15f;
    public float shakeStrength = 0.08f;
}
