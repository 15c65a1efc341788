/*
 * Empty component: Start and Update have no bodies, so attaching it adds no behaviour.
 */
using UnityEngine;

public class PlayerMaskController : MonoBehaviour
{
    void Start()
    {
        
    }

    void Update()
    {
        
    }
}
