/*
 * Tracks an enemy's health and the timed status effects put on it. RecibirDano subtracts health
 * and destroys the object at zero or below. AplicarDPS, AplicarSlow and AplicarStun each start a
 * coroutine that sets a state flag, tints the SpriteRenderer and undoes both after a wait. DPS
 * deals its damage through RecibirDano, so damage over time can kill. EstaStunneado, EstaSlowado
 * and VelocidadActual expose the state to other scripts.
 */
using UnityEngine;
using System.Collections;

public class Enemigo : MonoBehaviour
{
    [Header("Estadísticas")]
    [SerializeField] private int vidaMaxima = 5;
    /// <summary>
    /// Start overwrites this with vidaMaxima, so a value typed here in the Inspector does not carry
    /// into play.
    /// </summary>
    [SerializeField] private int vidaActual = 5;
    [SerializeField] private float velocidadBase = 3f;

    [Header("Estados")]
    private bool estaStunneado = false;
    private bool estaSlowado = false;
    private bool recibeDPS = false;
    private float velocidadActual;

    private Rigidbody2D rb;
    private SpriteRenderer spriteRenderer;
    private Coroutine dpsCoroutine;
    private TipoMascara tipoMascaraDPS;

    void Awake()
    {
        rb = GetComponent<Rigidbody2D>();
        spriteRenderer = GetComponent<SpriteRenderer>();
        // Set in Awake so VelocidadActual already returns the base speed when other components
        // read it in their Start.
        velocidadActual = velocidadBase;
    }

    void Start()
    {
        vidaActual = vidaMaxima;
    }

    /// <summary>
    /// Recibe daño directo
    /// </summary>
    public void RecibirDano(int cantidad)
    {
        // Health has no floor at zero: 2 health minus 5 gives -3, and any result of zero or below
        // runs Morir.
        vidaActual -= cantidad;
        Debug.Log($"Enemigo recibió {cantidad} de daño. Vida: {vidaActual}/{vidaMaxima}");
        
        if (vidaActual <= 0)
        {
            Morir();
        }
    }

    /// <summary>
    /// Inicia daño continuo (DPS)
    /// </summary>
    public void AplicarDPS(float dps, TipoMascara tipoMascara)
    {
        tipoMascaraDPS = tipoMascara;
        
        // Only one DPS runs at a time. A new application stops the old coroutine and restarts the
        // three-second window with the new rate instead of stacking.
        if (dpsCoroutine != null)
        {
            StopCoroutine(dpsCoroutine);
        }
        
        dpsCoroutine = StartCoroutine(DPSCoroutine(dps));
        
        // Cambiar color según tipo
        AplicarEfectoVisualDPS(tipoMascara);
    }

    private IEnumerator DPSCoroutine(float dps)
    {
        recibeDPS = true;
        // Damage lands after each one-second wait, at 1, 2 and 3 seconds, so there are three
        // ticks. With dps 2.6, each tick deals RoundToInt(2.6) = 3, for 9 in total.
        float tiempoTotal = 3f; // Duración del DPS
        float tiempoTranscurrido = 0f;
        
        while (tiempoTranscurrido < tiempoTotal)
        {
            yield return new WaitForSeconds(1f);
            RecibirDano(Mathf.RoundToInt(dps));
            tiempoTranscurrido += 1f;
        }
        
        recibeDPS = false;
        RemoverEfectoVisualDPS();
    }

    /// <summary>
    /// Aplica ralentización
    /// </summary>
    public void AplicarSlow(float porcentaje, float duracion)
    {
        // A slow that arrives during another is dropped, not refreshed. The first slow's
        // percentage and duration stand.
        if (!estaSlowado)
        {
            StartCoroutine(SlowCoroutine(porcentaje, duracion));
        }
    }

    private IEnumerator SlowCoroutine(float porcentaje, float duracion)
    {
        estaSlowado = true;
        // porcentaje is the fraction of speed removed: 0.3 with base 3 gives 3 × 0.7 = 2.1. When
        // the wait ends, speed goes back to the full base.
        velocidadActual = velocidadBase * (1f - porcentaje);

        if (spriteRenderer != null)
        {
            spriteRenderer.color = Color.cyan;
        }

        Debug.Log($"Enemigo ralentizado por {duracion} segundos");

        yield return new WaitForSeconds(duracion);

        estaSlowado = false;
        velocidadActual = velocidadBase;

        if (spriteRenderer != null)
        {
            spriteRenderer.color = Color.white;
        }
    }

    /// <summary>
    /// Aplica aturdimiento
    /// </summary>
    public void AplicarStun(float duracion)
    {
        // A stun received during a stun is ignored, so its duration is not extended.
        if (!estaStunneado)
        {
            StartCoroutine(StunCoroutine(duracion));
        }
    }

    private IEnumerator StunCoroutine(float duracion)
    {
        estaStunneado = true;

        if (rb != null)
        {
            // Velocity is cleared once here. Keeping the enemy still afterwards depends on whoever
            // reads EstaStunneado.
            rb.linearVelocity = Vector2.zero;
        }

        if (spriteRenderer != null)
        {
            spriteRenderer.color = Color.yellow;
        }

        Debug.Log($"Enemigo stunneado por {duracion} segundos");

        yield return new WaitForSeconds(duracion);

        estaStunneado = false;

        if (spriteRenderer != null)
        {
            spriteRenderer.color = Color.white;
        }
    }

    private void AplicarEfectoVisualDPS(TipoMascara tipo)
    {
        if (spriteRenderer == null) return;

        // Any other TipoMascara leaves the current tint unchanged.
        switch (tipo)
        {
            case TipoMascara.Fuego:
                spriteRenderer.color = Color.red;
                break;
            case TipoMascara.Hielo:
                spriteRenderer.color = Color.cyan;
                break;
            case TipoMascara.Electro:
                spriteRenderer.color = Color.yellow;
                break;
        }
    }

    private void RemoverEfectoVisualDPS()
    {
        // White is restored only when no slow or stun is running, because those effects reset the
        // colour themselves when they end.
        if (spriteRenderer != null && !estaSlowado && !estaStunneado)
        {
            spriteRenderer.color = Color.white;
        }
    }

    private void Morir()
    {
        Debug.Log("Enemigo eliminado");
        // Destroy takes effect at the end of the frame and also stops this object's coroutines,
        // including a pending DPS tick.
        Destroy(gameObject);
    }

    // Propiedades públicas
    public bool EstaStunneado => estaStunneado;
    public bool EstaSlowado => estaSlowado;
    public float VelocidadActual => velocidadActual;

    void Update()
    {
    }
}
