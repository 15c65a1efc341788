/*
 * Shows a fish's description and name on two text components when the object starts.
 */
using UnityEngine;
using TMPro;

public class PrefabFishDisplay : MonoBehaviour
{
    public Fish fish;
    public TextMeshPro FishDexText;
    public TextMeshPro text;
    public GameObject fishName;
    public GameObject fishDescription;
    public SpriteRenderer dexfishImage;
    public SpriteRenderer fishImage;
    /// <summary>
    /// Runs once before the first frame, so fish and both text fields must be assigned by then.
    /// </summary>
    public void Start()
    {
        text.text = fish.description;
        FishDexText.text = fish.name;
    }
}
