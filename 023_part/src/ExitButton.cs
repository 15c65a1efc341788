/*
 * Component holding references to the fishing controller object and a description object.
 */
using UnityEngine;

public class ExitButton : MonoBehaviour
{
    public GameObject fishingController;

    public GameObject description;
}
