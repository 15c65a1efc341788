using UnityEngine;
using UnityEngine.UI;

public class Card : MonoBehaviour
{
    public Image iconImage; // a imagem do card

    public Sprite hiddenIconSprite; // sprite da carta virada
    public Sprite iconSprite; // o próprio icone do card
    public bool is_selected; // marca se a carta está selecionada

    public CardController controller; // controlador do processo

    public AudioSource efeito;

    public void OnCardClick()
    {
        efeito.Play();
        // Looks the controller up on every click rather than using the controller field; the sound
        // plays before the selection is handled.
        CardController cardController = FindFirstObjectByType<CardController>(); // recupera o controlador do jogo
        cardController.SetSelected(this); // muda o estado de seleção da carta
    }

    /// <summary>
    /// Only stores the sprite; the card's image does not change until Show is called.
    /// </summary>
    public void setIconSprite(Sprite sp)
    {
        iconSprite = sp;
    }

    /// <summary>
    /// Hide and Show only swap the displayed sprite and leave is_selected unchanged.
    /// </summary>
    public void Hide() // mostra o verso do card
    {
        iconImage.sprite = hiddenIconSprite;
    }

    public void Show() // mostra o ícone do card
    {
        iconImage.sprite = iconSprite;
    }
}
