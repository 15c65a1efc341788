/*
 * Spawns mask power-ups from a serialized list of MascaraData, on a timer, on a key press, or
 * through public calls by index, by type or by the per-type shortcuts. Every path ends in
 * SpawnMascara, which instantiates the prefab and writes the chosen data into the PowerUpMascara
 * component's private mascaraData field by reflection. The mask and the spawn point are each
 * picked with UnityEngine.Random.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Gestor para spawnear máscaras en el escenario
/// Úsalo para instanciar diferentes tipos de máscaras
/// </summary>
public class MascaraManager : MonoBehaviour
{
    [Header("Configuración de Spawn")]
    [SerializeField] private GameObject powerUpMascaraPrefab; // Tu prefab PowerUpMascara
    [SerializeField] private Transform[] puntosDeSpawn;
    
    /// <summary>
    /// Pool every spawn path draws from; lookups by type take the first entry whose tipoMascara
    /// matches.
    /// </summary>
    [SerializeField] private List<MascaraData> todasLasMascaras = new List<MascaraData>();
    
    [Header("Spawn Aleatorio")]
    [SerializeField] private bool spawnAleatorio = true;
    [SerializeField] private float tiempoEntreSpawns = 10f;
    /// <summary>
    /// Absolute Time.time of the next automatic spawn; because it starts at zero, the first Update
    /// with spawnAleatorio on spawns immediately.
    /// </summary>
    private float tiempoProximoSpawn;
    
    [Header("Spawn Manual")]
    [SerializeField] private bool permitirSpawnManual = true;
    [SerializeField] private KeyCode teclaSpawnAleatorio = KeyCode.M;
    
    void Update()
    {
        // Spawn automático cada X segundos
        if (spawnAleatorio && Time.time >= tiempoProximoSpawn)
        {
            SpawnMascaraAleatoria();
            // The next spawn is scheduled from the current time, so with tiempoEntreSpawns 10 a
            // spawn at t=0 sets the next one at t=10.
            tiempoProximoSpawn = Time.time + tiempoEntreSpawns;
        }
        
        // Spawn manual con tecla
        if (permitirSpawnManual && Input.GetKeyDown(teclaSpawnAleatorio))
        {
            // The key adds a spawn on top of the timer and does not reset tiempoProximoSpawn.
            SpawnMascaraAleatoria();
        }
    }
    
    /// <summary>
    /// Spawnea una máscara aleatoria en un punto random
    /// </summary>
    public void SpawnMascaraAleatoria()
    {
        if (todasLasMascaras.Count == 0)
        {
            Debug.LogWarning("No hay máscaras configuradas en la lista");
            return;
        }
        
        if (puntosDeSpawn.Length == 0)
        {
            Debug.LogWarning("No hay puntos de spawn configurados");
            return;
        }
        
        // Seleccionar máscara y punto aleatorios
        MascaraData mascaraAleatoria = todasLasMascaras[Random.Range(0, todasLasMascaras.Count)];
        // Integer Random.Range excludes its upper bound, so with three entries the indices drawn
        // are 0, 1 or 2, for both the mask and the point.
        Transform puntoAleatorio = puntosDeSpawn[Random.Range(0, puntosDeSpawn.Length)];
        
        SpawnMascara(mascaraAleatoria, puntoAleatorio.position);
    }
    
    /// <summary>
    /// Spawnea una máscara específica en una posición concreta
    /// </summary>
    public void SpawnMascara(MascaraData mascara, Vector3 posicion)
    {
        // Without a prefab nothing is instantiated and the final log is skipped.
        if (powerUpMascaraPrefab == null)
        {
            Debug.LogError("No se ha asignado el prefab de PowerUpMascara");
            return;
        }
        
        GameObject spawn = Instantiate(powerUpMascaraPrefab, posicion, Quaternion.identity);
        PowerUpMascara powerUp = spawn.GetComponent<PowerUpMascara>();
        
        // mascaraData is looked up by name as a private instance field; if the component or the
        // field is absent, the spawned object keeps the prefab's own data.
        if (powerUp != null)
        {
            // Asignar la máscara específica usando reflexión
            var campo = powerUp.GetType().GetField("mascaraData", 
                System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
            if (campo != null)
            {
                campo.SetValue(powerUp, mascara);
            }
        }
        
        Debug.Log($"Máscara spawneada: {mascara.nombreMascara} en {posicion}");
    }
    
    /// <summary>
    /// Spawnea una máscara por índice de la lista
    /// </summary>
    public void SpawnMascaraEspecifica(int indice, Vector3 posicion)
    {
        // Out-of-range indices are ignored without a log.
        if (indice >= 0 && indice < todasLasMascaras.Count)
        {
            SpawnMascara(todasLasMascaras[indice], posicion);
        }
    }
    
    /// <summary>
    /// Spawnea una máscara por tipo
    /// </summary>
    public void SpawnMascaraPorTipo(TipoMascara tipo, Vector3 posicion)
    {
        // List.Find returns the first match or null, so when two masks share a type only the
        // earlier one is spawned.
        MascaraData mascaraPorTipo = todasLasMascaras.Find(m => m.tipoMascara == tipo);
        
        if (mascaraPorTipo != null)
        {
            SpawnMascara(mascaraPorTipo, posicion);
        }
        else
        {
            Debug.LogWarning($"No se encontró máscara del tipo: {tipo}");
        }
    }
    
    /// <summary>
    /// Métodos rápidos para spawnear cada tipo
    /// </summary>
    public void SpawnMascaraResistencia()
    {
        SpawnMascaraPorTipo(TipoMascara.Resistencia, GetRandomSpawnPoint());
    }
    
    public void SpawnMascaraFuego()
    {
        SpawnMascaraPorTipo(TipoMascara.Fuego, GetRandomSpawnPoint());
    }
    
    public void SpawnMascaraHielo()
    {
        SpawnMascaraPorTipo(TipoMascara.Hielo, GetRandomSpawnPoint());
    }
    
    public void SpawnMascaraElectro()
    {
        SpawnMascaraPorTipo(TipoMascara.Electro, GetRandomSpawnPoint());
    }
    
    public void SpawnMascaraVelocidad()
    {
        SpawnMascaraPorTipo(TipoMascara.Velocidad, GetRandomSpawnPoint());
    }
    
    public void SpawnMascaraSalto()
    {
        SpawnMascaraPorTipo(TipoMascara.Salto, GetRandomSpawnPoint());
    }
    
   public void SpawnMascaraSuerte()
    {
        SpawnMascaraPorTipo(TipoMascara.Suerte, GetRandomSpawnPoint());
    }

    /// <summary>
    /// Obtiene un punto de spawn aleatorio
    /// </summary>
    private Vector3 GetRandomSpawnPoint()
    {
        // With no spawn points this falls back to Vector3.zero, so the per-type shortcuts spawn at
        // the origin, whereas SpawnMascaraAleatoria returns early instead.
        if (puntosDeSpawn.Length == 0)
            return Vector3.zero;
            
        return puntosDeSpawn[Random.Range(0, puntosDeSpawn.Length)].position;
    }
}
