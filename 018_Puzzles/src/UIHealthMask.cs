/*
 * Shows the player's remaining health as a sprite chosen from maskStates. Start finds the
 * Player-tagged object, subscribes to Personaje's health and mask events, and draws once. Both
 * events lead to UpdateMaskUI, and OnDestroy removes the handlers.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIHealthMask : MonoBehaviour
{
    [SerializeField] private Image maskImage;
    [SerializeField] private Sprite[] maskStates;

    private Personaje personaje;

    void Start()
    {
        GameObject player = GameObject.FindGameObjectWithTag("Player");
        if (player != null)
        {
            personaje = player.GetComponent<Personaje>();
            if (personaje != null)
            {
                // If this Start runs before Personaje.Start, VidaActual is still 0 and the last
                // sprite shows. It corrects itself when Personaje fires OnVidaCambiada, which this
                // handler then receives.
                personaje.OnVidaCambiada += UpdateMaskUI;
                personaje.OnMascaraCambiada += UpdateMaskSprite;
                UpdateMaskSprite();
                UpdateMaskUI();
            }
        }
    }

    private void UpdateMaskUI()
    {
        if (personaje == null || maskStates.Length == 0 || maskImage == null)
            return;

        int vidaActual = personaje.VidaActual;
        // The index counts lost health from a fixed 3. Health 3 gives 0, health 1 gives 2, and
        // health 0 gives 3, clamped to the last sprite if fewer exist.
        int spriteIndex = Mathf.Clamp(3 - vidaActual, 0, maskStates.Length - 1);

        maskImage.sprite = maskStates[spriteIndex];

        Debug.Log("UI Mask actualizada: vida=" + vidaActual + ", índice=" + spriteIndex);
    }

    private void UpdateMaskSprite()
    {
        // With no mask equipped, a mask change does not redraw, but health events still do.
        if (personaje == null || personaje.mascaraEquipada == null)
            return;

        // Solo actualiza según la vida actual, ya no se usa spriteDestruida
        UpdateMaskUI();
    }

    void OnDestroy()
    {
        if (personaje != null)
        {
            personaje.OnVidaCambiada -= UpdateMaskUI;
            personaje.OnMascaraCambiada -= UpdateMaskSprite;
        }
    }
}
