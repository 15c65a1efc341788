using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class CardController : MonoBehaviour
{
    public Text pontuacao; // referência ao texto que exibe o tempo
    /// <summary>
    /// Delay in seconds before two unmatched cards turn back.
    /// </summary>
    public float timeRemaining = 5f; // tempo de atraso do fechamento do card

    private Card firstCard, secondCard; // cartas viradas na jogada
    private float closeTimer;

    public void Update()
    {
        if (secondCard == null) return;
        closeTimer -= Time.deltaTime;
        if (closeTimer > 0) return;
        foreach (var c in new[] { firstCard, secondCard }) { c.Hide(); c.is_selected = false; }
        firstCard = secondCard = null;
    }

    // Algoritmo que controla o fluxo do jogo ao clicar num card
   public void SetSelected(Card card)
   {
        if (card.is_selected || secondCard != null) return;
        card.is_selected = true;
        card.Show();
        if (firstCard == null) { firstCard = card; return; }
        if (firstCard.iconSprite == card.iconSprite) { firstCard = null; return; } // par encontrado: ficam viradas
        secondCard = card;
        closeTimer = timeRemaining;
   }
}
