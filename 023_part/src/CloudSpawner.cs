/*
 * Exposes inspector-set cloud prefabs, a spawn interval and two Y values.
 */
using UnityEngine;

public class CloudSpawner : MonoBehaviour
{
    public GameObject[] cloudPrefabs;
    public float spawnInterval = 3f;
    public float Ysmall = 10f;
    public float Ylarge = 5f;
}
