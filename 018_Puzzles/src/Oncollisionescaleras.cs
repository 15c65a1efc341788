using UnityEngine;
using UnityEngine.SceneManagement;

public class Oncollisionescaleras : MonoBehaviour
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
        // The name must match exactly, including the trailing space.
        if (col.gameObject.name == "Pared Scene change ")
        {
            // Every new contact schedules another load. The string must match the method name
            // below.
            Invoke("CargarEscena", 1.2f); // Wait 1.2 seconds before change scene
        }

    }

    void CargarEscena()
    {
        SceneManager.LoadScene(5);
    }
}
