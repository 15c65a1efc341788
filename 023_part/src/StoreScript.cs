/*
 * Store component that holds menu and text references plus shopkeeper dialogue; ActivateShop shows
 * the controller's speech bubble.
 */
using TMPro;
using UnityEngine;
using Random = UnityEngine.Random;

public class StoreScript : MonoBehaviour
{
    public GameObject fishingController;
    public GameObject storeMenu;
    public GameObject storeText;
    public GameObject nextRodText;
    public GameObject nextRodCost;
    
    public string[] storeKeeperDialogue;

    /// <summary>
    /// Needs fishingController to carry a FishingController component; otherwise GetComponent
    /// returns null and this call throws.
    /// </summary>
    public void ActivateShop()
    {
        fishingController.GetComponent<FishingController>().speechBubble.SetActive(true);
    }
}
