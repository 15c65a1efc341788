/*
 * Rolls the ball along its facing direction while the shared GameManager says the game has
 * started, and each left click flips its heading.
 */
using UnityEngine;

public class playercontroler : MonoBehaviour
{
    public float movespeed;
    public bool faceleft;
    
    void Start()
    {
        
    }


    void Update()
    {
        if (GameManager.instance.isgamestarted)
        {
            Move();
            checkinput();
        }

        // This check runs even before the game starts, so falling to y -2 or below always ends the
        // game.
        if (transform.position.y <= -2f)
        {
            GameManager.instance.gameover();
        }
    }

    private void Move()
    {
        transform.position += transform.forward * Time.deltaTime * movespeed;
    }
    private void checkinput()
    {
        if (Input.GetMouseButtonDown(0))
        {
            checkdir();
        }
    }

    /// <summary>
    /// Heading 0 rolls along +z and heading 90 along +x, the same two directions the platform
    /// spawner steps in.
    /// </summary>
    private void checkdir()
    {
        if (faceleft)
        {
            faceleft = false;
            transform.rotation = Quaternion.Euler(0, 90, 0);
        } else
        {
            faceleft = true;
            transform.rotation = Quaternion.Euler(0, 0, 0);
        }
    }
}
