/// <summary>
/// Effect categories for masks: resistance, damage and tool, numbered from zero.
/// </summary>
public enum CategoriaEfecto
{
    Resistencia = 0,
    Dano = 1,
    Herramienta = 2
}

public enum TipoMascara
{
    Resistencia = 0,
    Fuego = 1,
    Hielo = 2,
    Electro = 3,
    Velocidad = 4,
    Salto = 5,
    Suerte = 6
}
