/*
 * Pages the FishDex according to this object's own name. "Previous Page" lowers the controller's
 * page, stopping at 0, and "Next Page" raises it while page is below fish.Count / 4. With 9 fish
 * that bound is 2, so pages 0 to 2 exist and the last page shows one fish.
 */
using UnityEngine;

public class FishDexPageChange : MonoBehaviour
{ 
    public GameObject fishingController;
    // Start is called before the first frame update
    void Start()
    {
        
        
    }

    // Update is called once per frame
    void Update()
    {

    }

    void OnMouseDown()
    {
        if (name == "Previous Page")
        {
            var newPage = fishingController.GetComponent<FishingController>().page;
            if (newPage > 0)
            {
                fishingController.GetComponent<FishingController>().page -= 1;
            }
        }

        if (name == "Next Page")
        {
            var newPage = fishingController.GetComponent<FishingController>().page;
            if (newPage < fishingController.GetComponent<FishingController>().data.fish.Count / 4)
            {
                fishingController.GetComponent<FishingController>().page += 1;
            }
        }
    }
}
