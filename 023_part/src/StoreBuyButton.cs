/*
 * Component holding references to the fishing controller and a store text object.
 */
using TMPro;
using UnityEngine;

public class StoreBuyButton : MonoBehaviour
{
    public GameObject fishingController;

    public GameObject storeText;
}
