/*
 * A collectible that plays a shared sound and adds to UIManager's star count when the player
 * touches it.
 */
using UnityEngine;
using UnityEngine.UI;

public class Star : MonoBehaviour
{
    private GameObject stars;
    private void Start()
    {
        stars = GameObject.Find("Stars");
    }
    private void OnTriggerEnter2D(Collider2D collision)
    {
        if (collision.tag == "Player")
        {
            if(stars != null)
            {
                // The sound plays from the shared "Stars" object, so it keeps playing after this
                // star is destroyed.
                stars.GetComponent<AudioSource>().Play();
            }
            UIManager.countStar++;
            Destroy(gameObject, 0.2f);
        }
    }
}
