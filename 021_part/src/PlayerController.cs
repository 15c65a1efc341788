/*
 * Component holding a move speed and a reference to the fishing controller object.
 */
using UnityEngine;

public class PlayerController : MonoBehaviour
{
    public float moveSpeed = 5f;

    public GameObject fishingController;
}
