using UnityEngine;

public class MascaraManager : MonoBehaviour
{
    /// <summary>Genera una máscara al azar.</summary>
    public void SpawnMascaraAleatoria()
    {

    }

    /// <summary>Genera una máscara con un ScriptableObject específico.</summary>
    public void SpawnMascara(MascaraData mascara, Vector3 posicion)
    {

    }

    /// <summary>Genera una máscara por índice de la lista.</summary>
    public void SpawnMascaraEspecifica(int indice, Vector3 posicion)
    {

    }

    /// <summary>Genera una máscara buscando por tipo.</summary>
    public void SpawnMascaraPorTipo(TipoMascara tipo, Vector3 posicion)
    {

    }

    // --- Atajos de teclado ---

    public void SpawnMascaraResistencia()
    {
    }

    public void SpawnMascaraFuego()
    {
    }

    public void SpawnMascaraHielo()
    {

    }

    public void SpawnMascaraElectro()
    {

    }

    public void SpawnMascaraVelocidad()
    {
    }

    public void SpawnMascaraSalto()
    {
    }

    public void SpawnMascaraSuerte()
    {
    }
}
