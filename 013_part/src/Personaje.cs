using UnityEngine;
using System;

public class Personaje : MonoBehaviour
{
    /// <summary>Se dispara cada vez que la vida cambia.</summary>
    public event Action OnVidaCambiada;

    /// <summary>Se dispara cuando se equipa una nueva máscara.</summary>
    public event Action OnMascaraCambiada;

    [Header("Máscara equipada")]
    public MascaraData mascaraEquipada;

    public void RecibirDano(int cantidad = 1)
    {
    }

    public void EquiparMascara(MascaraData nuevaMascara)
    {
    }

    public void CurarCompleto()
    {

    }

    // --- Getters ---
    public int VidaActual
    {
        // Returns a constant 1 for every caller.
        get { return 1; }
    }

    public int VidaMax
    {
        get { return 1; }
    }
}
