/*
 * Store component holding references to its menu, text objects and keeper dialogue lines.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class StoreScript : MonoBehaviour
{
    public GameObject fishingController;
    public GameObject storeMenu;
    public GameObject storeText;
    public GameObject nextRodText;
    public GameObject nextRodCost;

    public string[] storeKeeperDialogue;
    /// <summary>
    /// Only enables the menu object and leaves the other store fields untouched.
    /// </summary>
    public void ActivateShop()
    {
        storeMenu.SetActive(true);
    }
    
}
