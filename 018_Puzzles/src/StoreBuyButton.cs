/*
 * Buys the next rod on click. It looks up the rod after currentRodIndex and shows a refusal if
 * money is short; otherwise it advances the index, deducts the price through AddMoney and returns
 * to Walking.
 */
using System.Linq;
using TMPro;
using UnityEngine;

public class StoreBuyButton : MonoBehaviour
{
    public GameObject fishingController;
    public GameObject storeText;
    int currentMoney = 0;

    private void OnMouseDown()
    {
        // Nothing to buy on the last rod, since there is no next index.
        if (fishingController.GetComponent<FishingController>().currentRodIndex + 1 >= fishingController.GetComponent<FishingController>().data.rods.Count())
        {
            return;
        }
        var nextRod = fishingController.GetComponent<FishingController>().data.rods[fishingController.GetComponent<FishingController>().currentRodIndex + 1];

        // For example, money 40 against a price of 50 shows the refusal and changes nothing.
        if (fishingController.GetComponent<FishingController>().money < nextRod.price)
        {
            storeText.GetComponent<TextMeshPro>().text = "Hey, you're too poor for that man! Go stimulate the economy some more, then we'll talk.";
        }
        else
        {

            fishingController.GetComponent<FishingController>().currentRodIndex++;
            fishingController.GetComponent<FishingController>().AddMoney(-nextRod.price);
            fishingController.GetComponent<FishingController>().SetState(State.Walking);
        }

    }


}
