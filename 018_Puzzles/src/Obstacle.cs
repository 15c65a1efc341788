/*
 * Ends the game when the player physically collides with this object.
 */
using UnityEngine;

public class Obstacle : MonoBehaviour
{
    private Canvas _canvas;
    private void Start()
    {
        _canvas = FindObjectOfType<Canvas>();
    }
    private void OnCollisionEnter2D(Collision2D collision)
    {
        if (collision.gameObject.tag == "Player")
        {   
            if(_canvas != null) _canvas.GetComponent<gamelose>().onGameLose();

            // The 2-second delay matches the delay gamelose waits before it shows the lose UI.
            Destroy(collision.gameObject, 2f);
        }
    }
}
