/*
 * Plays the jellyfish death animation when a "Jelly"-tagged object enters, and shows the win UI 3
 * seconds later.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class KillJelly : MonoBehaviour
{
    [SerializeField] private GameObject gamewinui;
    [SerializeField] private Animator jellyanim;

    private void OnTriggerEnter2D(Collider2D collision)
    {
        if(collision.gameObject.tag == "Jelly")
        {
            if (jellyanim != null)
            {
                Debug.Log("Set it true");
                jellyanim.SetBool("isDie", true);
            }
            // Invoke finds the method by its string name, so renaming setuiactive breaks the
            // delayed call.
            Invoke("setuiactive", 3f);
        }
    }

    private void setuiactive()
    {
        if (gamewinui != null) gamewinui.SetActive(true);
    }

}
