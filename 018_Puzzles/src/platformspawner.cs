/*
 * Lays a random path of platforms ahead of the first one by spawning a copy every 0.2 seconds.
 * Start seeds lastpos from the placed platform and starts the loop, and each pass moves newpos one
 * step and then makes it the new lastpos.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class platformspawner : MonoBehaviour
{
    public GameObject platform;
    public Transform lastplatform;

    private Vector3 lastpos;
    private Vector3 newpos;

    bool stop = false;
    void Start()
    {
        lastpos = lastplatform.position;
        StartCoroutine(Spawnplatforn());
    }


    void Update()
    {
        
    }

    void genratepos()
    {
        newpos = lastpos;
        // Random.Range with ints excludes the max, so this is 0 or 1; from (0,0,0), 1 gives
        // (2,0,0) and 0 gives (0,0,2).
        int rnd = Random.Range(0, 2);
        if (rnd > 0) {
            newpos.x += 2;
        } else{
            newpos.z += 2;
        }

    }
    IEnumerator Spawnplatforn()
    {
        while (!stop)
        {
            genratepos();

            Instantiate(platform, newpos, Quaternion.identity);
            lastpos = newpos;
            yield return new WaitForSeconds(0.2f);
        }
    }
}
