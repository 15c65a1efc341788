/*
 * Forwards a tail segment's border hits to the assigned Kopf, costing a point.
 */
using UnityEngine;

public class Segment : MonoBehaviour
{
    public Kopf kopfKlasse; 

    private void OnCollisionEnter(Collision coll)
    {
        if (coll.gameObject.CompareTag("Rand"))
        {
            kopfKlasse.RandGetroffen();
        }
    }
}
