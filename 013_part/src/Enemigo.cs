using System.Collections;
using UnityEngine;

public class Enemigo : MonoBehaviour
{
    /// <summary>True si está congelado.</summary>
    public bool EstaStunneado { get; private set; }

    /// <summary>True si está ralentizado.</summary>
    public bool EstaSlowado { get; private set; }

    /// <summary>Velocidad actual, reducida si hay slow activo.</summary>
    public float VelocidadActual { get; private set; }

    public void RecibirDano(int cantidad)
    {
    }

    public void AplicarDPS(float dps, TipoMascara tipoMascara)
    {
    }

    private IEnumerator CorutinaDPS(float dps)
    {
        yield break;
    }

    /// <summary>
    /// Aplica ralentización durante el tiempo indicado.
    /// </summary>
    /// <param name="porcentaje">Porcentaje de reducción (0.5 = 50%).</param>
    /// <param name="duracion">Duración en segundos.</param>
    public void AplicarSlow(float porcentaje, float duracion)
    {

    }

    private IEnumerator CorutinaSlow(float porcentaje, float duracion)
    {
        yield break;
    }

    /// <summary>
    /// Congela al enemigo durante el tiempo indicado.
    /// </summary>
    public void AplicarStun(float duracion)
    {

    }

    private IEnumerator CorutinaStun(float duracion)
    {
        yield break;
    }
}
