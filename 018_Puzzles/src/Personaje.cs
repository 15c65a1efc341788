using UnityEngine;
using System;

/// <summary>
/// Player health tied to the equipped mask; raises events for the UI.
/// </summary>
public class Personaje : MonoBehaviour
{
    [Header("Vida (Máscara)")]
    [SerializeField] private int vidaMax = 3;
    private int vidaActual;

    [Header("Máscara equipada")]
    public MascaraData mascaraEquipada;

    // Eventos para UI
    public event Action OnVidaCambiada;
    public event Action OnMascaraCambiada;

    void Start()
    {
        // Set before the events fire so listeners read full health.
        vidaActual = vidaMax;

        // disparar eventos iniciales para que la UI se sincronice
        OnMascaraCambiada?.Invoke();
        OnVidaCambiada?.Invoke();
    }

    public void RecibirDano(int cantidad = 1)
    {
        // Not clamped, so health can drop below zero.
        vidaActual -= cantidad;

        Debug.Log("DAÑO RECIBIDO: " + cantidad);
        Debug.Log("Vida ahora: " + vidaActual);
        Debug.Log("Hay suscriptores a OnVidaCambiada? " + (OnVidaCambiada?.GetInvocationList().Length ?? 0));

        OnVidaCambiada?.Invoke();

        // Al llegar a 0, desactivamos el Player (simula que murió)
        if (vidaActual <= 0)
        {
            Debug.Log("Jugador murió");
            // Deactivating stops this object's Update and physics; event subscribers stay
            // attached.
            gameObject.SetActive(false);
        }
    }

    public void EquiparMascara(MascaraData nuevaMascara)
    {
        // A null argument throws on the log line after the field is already set.
        mascaraEquipada = nuevaMascara;
        Debug.Log("Máscara equipada: " + nuevaMascara.name);

        Debug.Log("Hay suscriptores a OnMascaraCambiada? " + (OnMascaraCambiada?.GetInvocationList().Length ?? 0));

        // Curar al cambiar de máscara
        CurarCompleto();

        // Notificar cambio de máscara para actualizar UI
        OnMascaraCambiada?.Invoke();
    }

    /// <summary>
    /// Restores health to vidaMax and notifies listeners.
    /// </summary>
    public void CurarCompleto()
    {
        vidaActual = vidaMax;
        OnVidaCambiada?.Invoke();
    }

    // Propiedad pública para que UI/otros scripts lean la vida actual
    public int VidaActual => vidaActual;
    public int VidaMax => vidaMax;
}
