using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Componente de UI para mostrar la máscara equipada
/// Se actualiza en cada frame según la máscara equipada del Personaje
/// </summary>
public class MascaraUI : MonoBehaviour
{
    [SerializeField] private Personaje personaje;
    [SerializeField] private Image iconoMascara;
    [SerializeField] private Text nombreMascara;

    /// <summary>
    /// Runs every frame; personaje and iconoMascara must be assigned or this throws, while the name
    /// text is optional.
    /// </summary>
    void Update()
    {
        if (personaje.mascaraEquipada != null)
        {
            iconoMascara.enabled = true;
            iconoMascara.sprite = personaje.mascaraEquipada.iconoMascara;
            if (nombreMascara != null)
                nombreMascara.text = personaje.mascaraEquipada.nombreMascara;
        }
        else
        {
            iconoMascara.enabled = false;
            if (nombreMascara != null)
                nombreMascara.text = "";
        }
    }
}
