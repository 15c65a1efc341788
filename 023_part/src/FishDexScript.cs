/*
 * Component holding references to the fishing controller and a fish dex text object.
 */
using TMPro;
using UnityEngine;

public class FishDexScript : MonoBehaviour
{
    public GameObject fishingController;

    public GameObject fishDexText;
}
