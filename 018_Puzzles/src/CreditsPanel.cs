using UnityEngine;
using UnityEngine.UI;

public class CreditsPanel : MonoBehaviour
{
    [Header("Botones")]
    [SerializeField] private Button backButton;

    // Un botón por enlace de crédito
    [SerializeField] private Button[] creditLinks;

    [Header("Scroll de créditos (Opcional)")]
    [SerializeField] private ScrollRect creditsScroll;
    [SerializeField] private float scrollSpeed = 20f;

    private MainMenuManager menuManager;
    private bool autoScroll = false;

   private void Start()
{
    // Buscar MainMenuManager
    menuManager = FindObjectOfType<MainMenuManager>();

    // Configurar botón Back
    if (backButton != null)
    {
        backButton.onClick.AddListener(GoBackToMenu);
    }

    // Configurar botones de enlaces (cada botón → su propio link)
    if (creditLinks != null)
    {
        foreach (Button link in creditLinks)
        {
            // The lambda captures the loop variable. In C# 5 and later each iteration has its own
            // copy, so each listener reports its own button.
            link.onClick.AddListener(() =>
            {
                OnCreditLinkClicked(link);
            });
        }
    }

    // Configurar scroll automático
    if (creditsScroll != null)
    {
        // Iniciar desde arriba
        creditsScroll.verticalNormalizedPosition = 1f;

        // Activar scroll automático
        autoScroll = true;
    }
}

    private void Update()
    {
        // Scroll automático
        if (autoScroll && creditsScroll != null)
        {
            // This moves down by deltaTime / scrollSpeed per frame. At 20, one pass from top to
            // bottom takes 20 seconds, so larger values scroll slower.
            creditsScroll.verticalNormalizedPosition -=
                Time.deltaTime / scrollSpeed;

            // Reiniciar cuando termina
            if (creditsScroll.verticalNormalizedPosition <= 0f)
            {
                // Wrapping to the top makes the credits loop.
                creditsScroll.verticalNormalizedPosition = 1f;
            }

            // Detener si el usuario toca
            if (
                Input.GetAxis("Mouse ScrollWheel") != 0f ||
                Input.touchCount > 0
            )
            {
                // Any wheel or touch input ends auto-scroll. Nothing in this class turns it back
                // on.
                autoScroll = false;
            }
        }
    }

    private void GoBackToMenu()
    {
        if (menuManager != null)
        {
            // The manager also plays the click sound and restores the main panel.
            menuManager.HideCredits();
        }
        else
        {
            // Fallback si no encuentra MainMenuManager
            gameObject.SetActive(false);
        }
    }

   private void OnCreditLinkClicked(Button link)
{
    Debug.Log("Link de crédito clickeado: " + link.name);
}
}
