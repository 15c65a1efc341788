/*
 * Component that only holds a reference to the fishing controller object.
 */
using UnityEngine;

public class FishDexPageChange : MonoBehaviour
{
    public GameObject fishingController;
}
