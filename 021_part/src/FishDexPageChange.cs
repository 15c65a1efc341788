/*
 * Component that stores only a reference to the fishing controller object.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class FishDexPageChange : MonoBehaviour
{
    public GameObject fishingController;

    


}
