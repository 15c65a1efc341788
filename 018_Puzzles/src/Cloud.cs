/*
 * Picks a random sprite for the cloud at start, then moves it left at speed units per second and
 * destroys it once its x drops below destroyXPosition.
 */
using UnityEngine;

public class Cloud : MonoBehaviour
{
    public float speed = 2f;
    public Sprite[] clouds;
    public float destroyXPosition = -10f; 

    void Start()
    {
        int randomIndex = Random.Range(0, clouds.Length);

        GetComponent<SpriteRenderer>().sprite = clouds[randomIndex];
    }
    void Update()
    {
        transform.Translate(Vector2.left * speed * Time.deltaTime);

        if (transform.position.x < destroyXPosition)
        {
            Destroy(gameObject);
        }
    }
}
