/*
 * Component holding references to the fishing controller and store text objects.
 */
using TMPro;
using UnityEngine;

public class StoreBuyButton : MonoBehaviour
{
    public GameObject fishingController;
    public GameObject storeText;
}
