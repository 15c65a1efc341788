/*
 * Each public method loads one scene by its index in the build settings, or quits the application,
 * so the indexes depend on the scene order set in the build.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class ChangePages : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    } 

        public void Intro()
        {
            SceneManager.LoadScene(0);
        }

        public void Menu()
        {
            SceneManager.LoadScene(1);
        }
        public void Animacion()
        {
            SceneManager.LoadScene(2);
        }
        public void Nivel1()
        {
            SceneManager.LoadScene(3);
        }
        public void Nivel1regreso()
        {
            SceneManager.LoadScene(8);
        }
        public void Talvalin() {
            SceneManager.LoadScene(10);
        }

        public void Acabar()
        {
             // The argument is the process exit code, and quitting is ignored in the editor.
             Application.Quit(6);
        }
}
