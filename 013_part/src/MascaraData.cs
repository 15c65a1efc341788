/*
 * Defines the mask types, the effect categories and a ScriptableObject asset for each mask. Each
 * asset holds the mask's sprites, description and tuning values, grouped under Inspector headers
 * by effect category. New assets are created from the PowerUps/Mascara menu entry.
 */
using UnityEngine;

/// <summary>
/// Unity stores enum fields in assets by their index, so reordering or inserting members changes
/// which type existing assets point to.
/// </summary>
public enum TipoMascara
{
    Resistencia,
    Fuego,
    Hielo,
    Electro,
    Velocidad,
    Salto,
    Suerte
}

public enum CategoriaEfecto
{
    Resistencia,
    Dano,
    Herramienta
}

/// <summary>
/// fileName is only the default name given to assets created through this menu entry.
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
    public int vidaExtra = 0;
    public int escudoExtra = 0;
    public float velocidadRegeneracion = 0f;

    [Header("Efectos - Daño")]
    public float danoPorSegundo = 0f;
    public float porcentajeSlow = 0f;
    public float duracionSlow = 0f;
    public float duracionStun = 0f;
    public float probabilidadStun = 0f;

    [Header("Efectos - Herramienta")]
    public float multiplicadorVelocidad = 1f;
    public float multiplicadorSalto = 1f;
    public float probabilidadCritico = 0f;
    public float multiplicadorSuerte = 1f;

    [Header("Duración")]
    public float duracionEfecto;

    [Header("Visual")]
    public Color colorParticulas;
    public GameObject efectoVisualPrefab;
}
