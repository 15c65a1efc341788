using UnityEngine;
using UnityEngine.SceneManagement;

public class oncollision : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    void OnCollisionEnter2D(Collision2D col)
    {
        if (col.gameObject.name == "Pared Scene change ")
        {
            // Waits 5.5 seconds. Repeated contacts queue repeated loads of scene 3.
            Invoke("CargarEscena", 5.5f); // Wait 5.5 seconds before change scene
        }

    }

    void CargarEscena()
    {
        SceneManager.LoadScene(3);
    }
}
