/*
 * Spawns a random cloud prefab every spawnInterval seconds, starting at once, at the spawner's
 * local x and its local y shifted by a random value from -Ysmall to Ylarge. The interval is read
 * only once, in Start.
 */
using UnityEngine;

public class CloudSpawner : MonoBehaviour
{
   
    public GameObject[] cloudPrefabs; 
    public float spawnInterval = 3f; 
    public float Ysmall;
    public float Ylarge;

    void Start()
    {
        
        InvokeRepeating("SpawnCloud", 0f, spawnInterval);
    }

    void SpawnCloud()
    {
        // Choose a random cloud prefab
        GameObject cloudPrefab = cloudPrefabs[Random.Range(0, cloudPrefabs.Length)];
        
        float randomYPosition = Random.Range(-Ysmall, Ylarge);

        Vector2 spawnPosition = new Vector2(transform.localPosition.x, (transform.localPosition.y + randomYPosition));

        // Spawn the cloud at the determined position
        GameObject cloud = Instantiate(cloudPrefab, spawnPosition, Quaternion.identity);
    }
}
