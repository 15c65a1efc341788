using UnityEngine;


/// <summary>
/// Walk speed and a link to the controller.
/// </summary>
public class PlayerController : MonoBehaviour
{
    public float moveSpeed = 10f;

    public GameObject fishingController;
}
