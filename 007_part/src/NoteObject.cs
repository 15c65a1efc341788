using UnityEngine;

public class NoteObject : MonoBehaviour
{
    /// <summary>
    /// Tells whether the note is currently in a position where pressing the key counts as a hit.
    /// </summary>
    public bool canBePressed; // variável booleana para saber se a nota pode ser pressionada ou não
    public KeyCode keyToPress; // variável que armazena a tecla que deve ser pressionada para acertar a nota
    [Header("Configuração Especial")]
    public bool isLastNote; // marca se esta é a última nota do arquivo
}
