using UnityEngine;

/// <summary>
/// Settings for spawning clouds at timed intervals.
/// </summary>
public class CloudSpawner : MonoBehaviour
{
    public GameObject[] cloudPrefabs; // Prefab of the cloud to spawn
    public float spawnInterval = 6f;   // Time interval between spawning clouds
    /// <summary>
    /// Ysmall and Ylarge bound the spawn height.
    /// </summary>
    public float Ysmall = 2f;        // Range for Y position of spawning
    public float Ylarge = 3.5f;
}
