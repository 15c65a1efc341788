/*
 * Component storing references to the fishing controller and fish dex text objects.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class FishDexScript : MonoBehaviour
{

    public GameObject fishingController;
    public GameObject fishDexText;
    
}
