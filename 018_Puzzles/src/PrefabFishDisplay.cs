/*
 * Shows one FishDex slot. FishingController assigns fish to it every frame it is in the FishDex
 * state. Update shows the fish's name and, if its id is in collectedFish, its sprite; otherwise it
 * shows the sprite named by the image plus "_fill", and a null fish blanks the slot. Clicking a
 * caught fish switches to FishDexCloseUp and fills the close-up panel, while clicking an uncaught
 * one only changes the FishDex message.
 */
using UnityEngine;
using TMPro;

public class PrefabFishDisplay : MonoBehaviour
{
    public Fish fish = new Fish() ;
    public TextMeshPro FishDexText;
    public TextMeshPro text;

    GameObject fishingController;

    public GameObject fishName;
    public GameObject fishDescription;

    public SpriteRenderer dexfishImage;
    public SpriteRenderer fishImage;


    public void Start()
    {
        // Found once by object name; Update and clicks rely on that object existing.
        fishingController = GameObject.Find("FishingController");
    }
    // Update is called once per frame
    void Update()
    {
        if (fish == null)
        {
            text.text = "";
            fishImage.sprite = null;
        }
        else
        {
            text.text = fish.name;
            if (fishingController.GetComponent<FishingController>().collectedFish.Contains(fish.id))
            {
                fishImage.sprite = Resources.Load<Sprite>(fish.image);
                
            }
            else
            {
                fishImage.sprite = Resources.Load<Sprite>(fish.image + "_fill");
            }
        }
        
    }


    void OnMouseDown()
    {
        // A slot past the end of a short last page holds no fish.
        if (fish == null) return;

        if (fishingController.GetComponent<FishingController>().collectedFish.Contains(fish.id))
        {
            fishingController.GetComponent<FishingController>().SetState(State.FishDexCloseUp);
            fishName.GetComponent<TextMeshPro>().text = fish.name;
            fishDescription.GetComponent<TextMeshPro>().text = fish.description;
            dexfishImage.sprite = Resources.Load<Sprite>(fish.image);
        }
        else
        {
            FishDexText.text = "You have not caught this slippery fish.";
        }

    }
}
