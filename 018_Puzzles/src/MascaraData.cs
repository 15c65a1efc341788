/*
 * Asset type describing one mask. It holds a name, description, icon and four wear-stage sprites,
 * its TipoMascara and CategoriaEfecto, and tuning values for resistance, damage effects, movement
 * multipliers, duration and particle colour. PowerUpMascara passes an instance to
 * Personaje.EquiparMascara, and the UI reads iconoMascara and nombreMascara.
 */
using UnityEngine;

/// <summary>
/// Adds a PowerUps/Mascara entry to the Assets create menu; new assets default to the name
/// NuevaMascara.
/// </summary>
[CreateAssetMenu(fileName = "NuevaMascara", menuName = "PowerUps/Mascara")]
public class MascaraData : ScriptableObject
{
    public string nombreMascara;
    public Sprite spriteNormal;
    public Sprite spriteAgrietado;
    public Sprite spriteMuyRoto;
    public Sprite spriteDestruida;

    [Header("Información Básica")]
    [TextArea(2, 4)]
    public string descripcion;
    public Sprite iconoMascara;
    public TipoMascara tipoMascara;
    public CategoriaEfecto categoria;

    [Header("Efectos - Resistencia")]
    public int vidaExtra;
    public int escudoExtra;
    public float velocidadRegeneracion;

    [Header("Efectos - Daño")]
    public float danoPorSegundo;
    public float porcentajeSlow;
    public float duracionSlow;
    public float duracionStun;
    public float probabilidadStun;
    public float probabilidadCritico;
    public GameObject efectoVisualPrefab;

    [Header("Efectos - Herramienta")]
    public float multiplicadorVelocidad = 1f;
    public float multiplicadorSalto = 1f;
    public float multiplicadorSuerte = 1f;

    [Header("Duración")]
    public float duracionEfecto = -1f;

    [Header("Visual")]
    public Color colorParticulas = Color.white;
}
