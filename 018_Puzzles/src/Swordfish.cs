/*
 * Trigger-based hazard that destroys the player and runs the lose sequence on contact.
 */
using UnityEngine;

public class Swordfish : MonoBehaviour
{
    private Canvas _canvas;

    private void Start()
    {
        _canvas = FindObjectOfType<Canvas>();
    }
    private void OnTriggerEnter2D(Collider2D collision)
    {
        if (collision.gameObject.tag == "Player")
        {
            Destroy(collision.gameObject, 2f);

            if (_canvas != null) _canvas.GetComponent<gamelose>().onGameLose();
        }
    }
}
