/*
 * Opens the FishDex on click, but only from Walking, Start, CanFish or CanShop, so it cannot
 * interrupt fishing, shopping or the narrative. It also sets the FishDex heading text.
 */
using TMPro;
using UnityEngine;

public class FishDexScript : MonoBehaviour
{
    public GameObject fishingController;
    public GameObject fishDexText;

    void OnMouseDown()
    {
        var state = fishingController.GetComponent<FishingController>().state;

        if (state == State.Walking || state == State.Start || state == State.CanFish || state == State.CanShop)
        {
            fishingController.GetComponent<FishingController>().SetState(State.FishDex);
            fishDexText.GetComponent<TextMeshPro>().text = "This is the FishDex, where you display your fish after you murder them" ;
        }  
    }
}
