/*
 * A secondary evolve pickup. It resets the player to unit scale and restarts the shared Evolver's
 * shrink cycle.
 */
using UnityEngine;

public class sideEvolver : MonoBehaviour
{
    private Evolver evolverScript;

    private void Start()
    {
        evolverScript = FindObjectOfType<Evolver>().GetComponent<Evolver>();
    }
    private void OnTriggerEnter2D(Collider2D collision)
    {
        if (collision.tag == "Player")
        {
            // Setting isEvolve ends any pending evolve window without a loss, as touching Evolver
            // itself does.
            Evolver.isEvolve = true;
            Evolver.isReducing = true;
            Evolver.nextTime = Time.time + 10f;
            // Unlike Evolver, this resets the scale to a fixed (1,1,1) rather than the scale
            // recorded at the start.
            collision.transform.localScale = new Vector3(1, 1, 1);

            if(evolverScript != null)
            {
                evolverScript.StartScaling();
            } else Debug.Log("evolver script empty");
            
        }
    }
}
