/*
 * Trigger pickup that equips its MascaraData on any entering collider with a Personaje, which also
 * fully heals it, then destroys itself.
 */
using UnityEngine;

public class PowerUpMascara : MonoBehaviour
{
    [SerializeField] private MascaraData mascaraData;

    private void OnTriggerEnter(Collider other)
    {
        Personaje personaje = other.GetComponent<Personaje>();

        if (personaje != null)
        {
            personaje.EquiparMascara(mascaraData);
            Destroy(gameObject);
        }
    }
}
