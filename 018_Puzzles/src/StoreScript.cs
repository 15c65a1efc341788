/*
 * Drives the store menu. Each frame it hides the menu, reads the controller's state, and shows the
 * menu only in InShop, where Escape returns to Walking. Clicking the store while Walking or Start
 * enters InShop and shows a random shopkeeper line. ActivateShop fills in the next rod's name and
 * cost from data.rods at currentRodIndex + 1.
 */
using System.Linq;
using TMPro;
using UnityEngine;

public class StoreScript : MonoBehaviour
{
    public GameObject fishingController;
    public GameObject storeMenu;
    public GameObject storeText;
    public GameObject nextRodText;
    public GameObject nextRodCost;
    public string[] storeKeeperDialogue;

    /// <summary>
    /// Stored in Update and read by OnMouseDown, so a click acts on the state from the last Update.
    /// </summary>
    private State state;
    void Update()
    {
        // Hidden first and shown again below, so the menu is visible only in frames where the
        // state is InShop.
        storeMenu.SetActive(false);
        state = fishingController.GetComponent<FishingController>().state;

        if (state == State.InShop)
        {
            storeMenu.SetActive(true);
        }


        if (state == State.InShop && Input.GetKeyDown(KeyCode.Escape))
        {   
            fishingController.GetComponent<FishingController>().SetState(State.Walking);

        }

    }

    /// <summary>
    /// Indexes the next rod; the rod texts are left as they are when the last rod is already owned.
    /// </summary>
    public void ActivateShop()
    {
        storeText.GetComponent<TextMeshPro>().text = storeKeeperDialogue[Random.Range(0, storeKeeperDialogue.Length)];

        // For example, with 3 rods and index 2, 3 >= 3, so it returns after setting the dialogue
        // line.
        if (fishingController.GetComponent<FishingController>().currentRodIndex + 1 >= fishingController.GetComponent<FishingController>().data.rods.Count())
        {
            return;
        }

        var nextRod = fishingController.GetComponent<FishingController>().data.rods[fishingController.GetComponent<FishingController>().currentRodIndex + 1];

        nextRodText.GetComponent<TextMeshPro>().text = nextRod.name;
        nextRodCost.GetComponent<TextMeshPro>().text = "Cost: " + nextRod.price;
    }

    private void OnMouseDown()
    {

        if (state == State.Walking ||
            state == State.Start)
        {
            fishingController.GetComponent<FishingController>().SetState(State.InShop);

            // A random entry from storeKeeperDialogue; the array must not be empty.
            storeText.GetComponent<TextMeshPro>().text = storeKeeperDialogue[Random.Range(0, storeKeeperDialogue.Length)];

            if (fishingController.GetComponent<FishingController>().currentRodIndex == 3)
            {
                nextRodText.GetComponent<TextMeshPro>().text = "Hey, I've got a special secret I'm going to share to you, since you've caught so many fish!";
                nextRodCost.GetComponent<TextMeshPro>().text = "Cost: 1000";
            }

        }
    }
}
