using UnityEngine;

/// <summary>
/// Movement settings and sprite choices for a drifting cloud.
/// </summary>
public class Cloud : MonoBehaviour
{
    public float speed = 1f;           // Speed at which the cloud moves
    /// <summary>
    /// Units along x, in world space.
    /// </summary>
    public float destroyXPosition = 23f; // X position at which the cloud will be destroyed
    public Sprite[] clouds;
}
