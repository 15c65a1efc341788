/*
 * Victory pickup: the first Player-tagged collider to enter the trigger announces the win through
 * GameManager and plays the optional sound, particles and flash. It then hides the mask, gives the
 * player a newly created MascaraData and loads the next level 3 seconds later.
 */
using UnityEngine;

public class MascaraVictoria : MonoBehaviour
{
    [Header("Configuración")]
    [SerializeField] private string mensajeVictoria = "¡HAS GANADO!";
    [SerializeField] private Color colorTexto = Color.yellow;

    [SerializeField] private AudioClip sonidoVictoria;

    [Header("Efectos")]
    [SerializeField] private ParticleSystem particulasVictoria;
    [SerializeField] private GameObject efectoDestello;

    /// <summary>
    /// Set before the pickup runs, so a second trigger event cannot repeat it.
    /// </summary>
    private bool yaRecogida = false;

    private void OnTriggerEnter(Collider other)
    {
        if (yaRecogida) return;

        if (other.CompareTag("Player"))
        {
            yaRecogida = true;
            RecogerMascara(other.gameObject);
        }
    }

    private void RecogerMascara(GameObject jugador)
    {
        Debug.Log("¡Máscara de la victoria recogida!");

        // Mostrar mensaje de victoria a través del GameManager
        GameManager.Instance.MostrarVictoria(mensajeVictoria, colorTexto);

        // Sonido
        if (sonidoVictoria != null)
        {
            // PlayClipAtPoint plays from a temporary source, so the sound does not depend on this
            // object.
            AudioSource.PlayClipAtPoint(sonidoVictoria, transform.position);
        }

        // Partículas
        if (particulasVictoria != null)
        {
            particulasVictoria.Play();
        }

        // Efecto visual
        if (efectoDestello != null)
        {
            Instantiate(efectoDestello, transform.position, Quaternion.identity);
        }

        // Ocultar máscara
        GetComponent<MeshRenderer>().enabled = false;
        // The object stays active, so the particles and the pending Invoke still run after the
        // mask is hidden.
        GetComponent<Collider>().enabled = false;

        // Pasar de nivel después de un tiempo
        Invoke("FinalizarNivel", 3f);

        // Entregar máscara al jugador
        Personaje personaje = jugador.GetComponent<Personaje>();
        if (personaje != null)
        {
            personaje.EquiparMascara(CrearMascaraEspecial());
        }
        }

    /// <summary>
    /// Called by name through Invoke, so renaming this method stops the level change.
    /// </summary>
    private void FinalizarNivel()
    {
        GameManager.Instance.CargarSiguienteNivel();
    }

    private MascaraData CrearMascaraEspecial()
    {
        MascaraData mascaraVictoria =
            ScriptableObject.CreateInstance<MascaraData>();

        mascaraVictoria.nombreMascara = "Máscara de la Victoria";

        return mascaraVictoria;
    }
}
