/*
 * Destroys its GameObject time seconds after SelfDestroyIn is started as a coroutine.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SelfDestroy : MonoBehaviour
{
    public float time;
    public IEnumerator SelfDestroyIn()
    { 
        yield return new WaitForSeconds(time);
        Destroy(gameObject);
    }
}
