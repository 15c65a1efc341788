/*
 * Each public method replaces the current scene with one fixed scene, loaded by name through
 * SceneManager.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class ChangePages : MonoBehaviour
{
    public void Intro()
    {
        SceneManager.LoadScene("intro");
    }

    public void Menu()
    {
        // The name must match the scene exactly, accented letter included, and the scene must be
        // in the build settings.
        SceneManager.LoadScene("menú");
    }
    public void Animacion()
    {
        SceneManager.LoadScene("AnimacionAbuela");
    }
    public void Nivel1()
    {
        SceneManager.LoadScene("tutorial");
    }
    public void Nivel1regreso()
    {
        SceneManager.LoadScene("tutorialregreso");
    }
    public void Luismi()
    {
        SceneManager.LoadScene("Luis_Miguel");
    }
    public void Acabar()
    {
        SceneManager.LoadScene("final");
    }
}
