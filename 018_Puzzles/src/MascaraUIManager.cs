using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Alternativa a MascaraUI que solo actualiza la UI cuando cambia la máscara
/// </summary>
public class MascaraUIManager : MonoBehaviour
{
    [Header("Referencias")]
    [SerializeField] private Personaje personaje;
    [SerializeField] private Image iconoMascara;
    [SerializeField] private Text nombreMascara;
    [SerializeField] private GameObject panelUI;

    /// <summary>
    /// Last mask drawn; compared by reference, so re-equipping the same asset does not redraw.
    /// </summary>
    private MascaraData ultimaMascara;

    void Start()
    {
        // Actualizar UI con máscara inicial
        ActualizarUI();
    }

    void Update()
    {
        if (personaje == null)
            return;

        // Solo actualizar si la máscara cambió
        if (personaje.mascaraEquipada != ultimaMascara)
        {
            ActualizarUI();
        }
    }

    /// <summary>
    /// Actualiza la UI con la máscara actual
    /// </summary>
    private void ActualizarUI()
    {
        // panelUI must be assigned, including in the no-mask case.
        if (personaje == null || personaje.mascaraEquipada == null)
        {
            // Sin máscara: ocultar UI
            panelUI.SetActive(false);
            // Clearing this lets a later equip of any mask count as a change.
            ultimaMascara = null;
            return;
        }

        MascaraData mascara = personaje.mascaraEquipada;

        // Mostrar UI
        panelUI.SetActive(true);

        // Actualizar icono
        iconoMascara.sprite = mascara.iconoMascara;

        // Actualizar nombre
        nombreMascara.text = mascara.nombreMascara;

        // Stored last so a failed refresh is retried next frame.
        ultimaMascara = mascara;
    }

}
