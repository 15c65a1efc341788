/*
 * Starts the jellyfish's move animation when the player enters this trigger.
 */
using UnityEngine;

public class Trigger : MonoBehaviour
{
    [SerializeField] private Animator jellyFishAnim;
    private void OnTriggerEnter2D(Collider2D collision)
    {
        if (collision.tag == "Player")
        {
            jellyFishAnim.SetBool("isMove", true);
        }
    }
}
