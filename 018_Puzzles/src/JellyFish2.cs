/*
 * Makes the jellyfish lunge past the player every 3 seconds.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class JellyFish2 : MonoBehaviour
{
    public Transform player;

    public float speed = 5f;
    Rigidbody2D rb;
    Vector2 direction;
    RaycastHit2D hit;
    bool canAttack = true;
    private Vector3 tragetPos;
    private Vector3 playerTempPos;

    private void Start()
    {
        StartCoroutine(attack());
    }
    void Update()
    {
        if (player != null && canAttack)
        {
            float dis = Vector3.Distance(transform.position, tragetPos);

            // The step is speed divided by the remaining distance, so at 5 units away with speed 5
            // it moves 1 unit per second.
            transform.position = Vector3.MoveTowards(transform.position, tragetPos, Time.deltaTime * speed / dis);
        }
    }

    /// <summary>
    /// Each call aims a point 3 units beyond the player, away from the jellyfish. From (0,0) with
    /// the player at (4,0), the target is (7,0). Once the player is gone, canAttack stays false and
    /// movement stops.
    /// </summary>
    IEnumerator attack()
    {
        if (player != null)
        {
            direction = (player.position - transform.position).normalized;
            canAttack = true;
            playerTempPos = player.position;
            tragetPos = player.position + (transform.position - player.position).normalized * -3;

        }

        yield return new WaitForSeconds(3f);
        canAttack = false;
        StartCoroutine(attack());
    }
}
