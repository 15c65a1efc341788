/*
 * Returns the game to the Walking state when this object is clicked.
 */
using TMPro;
using UnityEngine;

public class ExitButton : MonoBehaviour
{
    public GameObject fishingController;
    public GameObject description;
    void OnMouseDown()
    {
        fishingController.GetComponent<FishingController>().SetState(State.Walking);
    }
}
