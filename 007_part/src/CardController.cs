using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class CardController : MonoBehaviour
{
    public Text pontuacao; // referência ao texto que exibe o tempo
    /// <summary>
    /// Delay in seconds, which Update and SetSelected as shown do not read.
    /// </summary>
    public float timeRemaining = 5f; // tempo de atraso do fechamento do card

    public void Update()
    {
        
    }

    // Algoritmo que controla o fluxo do jogo ao clicar num card
   public void SetSelected(Card card) { }
}
