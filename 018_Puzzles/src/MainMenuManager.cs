using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
#if UNITY_EDITOR
using UnityEditor;
#endif

public class MainMenuManager : MonoBehaviour
{
    [Header("Botones")]
    [SerializeField] private Button startButton;
    [SerializeField] private Button creditsButton;
    [SerializeField] private Button exitButton;

    [Header("Paneles")]
    [SerializeField] private GameObject mainMenuPanel;
    [SerializeField] private GameObject creditsPanel;

    [Header("Transiciones")]
    [SerializeField] private string gameSceneName = "Level1";
    [SerializeField] private float sceneTransitionDelay = 0.5f;

    [Header("Efectos de sonido (Opcional)")]
    [SerializeField] private AudioClip buttonClickSound;
    [SerializeField] private AudioClip menuMusic;

    private AudioSource audioSource;

    void Start()
    {
        // Configurar audio, si existe
        if (GetComponent<AudioSource>() == null)
            audioSource = gameObject.AddComponent<AudioSource>();
        else
            audioSource = GetComponent<AudioSource>();

        // Música del menú
        if (menuMusic != null)
        {
            audioSource.clip = menuMusic;
            audioSource.loop = true;
            audioSource.Play();
        }

        // Configurar botones dinámicamente
        if (startButton != null)
            startButton.onClick.AddListener(StartGame);

        if (creditsButton != null)
            creditsButton.onClick.AddListener(ShowCredits);

        if (exitButton != null)
            exitButton.onClick.AddListener(ExitGame);

        // Mostrar menú principal primero
        if (mainMenuPanel != null)
            mainMenuPanel.SetActive(true);

        if (creditsPanel != null)
            creditsPanel.SetActive(false);

        // Cursor visible y desbloqueado
        Cursor.visible = true;
        Cursor.lockState = CursorLockMode.None;
    }

    // Iniciar juego
    public void StartGame()
    {
        PlayButtonSound();

        Debug.Log("Iniciando juego...");

        // Desactivar botones durante transición
        DisableButtons();

        // Efecto fade opcional
        Animator fadeAnimator;
        if (TryGetComponent<Animator>(out fadeAnimator))
            fadeAnimator.SetTrigger("FadeOut");

        // Esperar antes de cargar escena
        Invoke(nameof(LoadGameScene), sceneTransitionDelay);
    }

    // Mostrar créditos
    public void ShowCredits()
    {
        PlayButtonSound();

        Debug.Log("Mostrando créditos...");

        if (mainMenuPanel != null && creditsPanel != null)
        {
            mainMenuPanel.SetActive(false);
            creditsPanel.SetActive(true);
        }
    }

    // Regresar al menú
    public void HideCredits()
    {
        PlayButtonSound();

        if (mainMenuPanel != null && creditsPanel != null)
        {
            creditsPanel.SetActive(false);
            mainMenuPanel.SetActive(true);
        }
    }

    // Salir del juego
    public void ExitGame()
    {
        PlayButtonSound();

        Debug.Log("Saliendo del juego...");

        DisableButtons();

        Invoke(nameof(QuitApplication), 0.5f);
    }

    private void LoadGameScene()
    {
        if (!string.IsNullOrEmpty(gameSceneName))
            SceneManager.LoadScene(gameSceneName);
        else
        {
            Debug.LogError("Nombre de escena no asignado!");
            EnableButtons();
        }
    }

    private void QuitApplication()
    {
#if UNITY_EDITOR
        EditorApplication.isPlaying = false;
#else
        Application.Quit();
#endif
    }

    private void PlayButtonSound()
    {
        if (buttonClickSound != null && audioSource != null)
            audioSource.PlayOneShot(buttonClickSound);
    }

    private void DisableButtons()
    {
        if (startButton != null)
            startButton.interactable = false;

        if (creditsButton != null)
            creditsButton.interactable = false;

        if (exitButton != null)
            exitButton.interactable = false;
    }

    private void EnableButtons()
    {
        if (startButton != null)
            startButton.interactable = true;

        if (creditsButton != null)
            creditsButton.interactable = true;

        if (exitButton != null)
            exitButton.interactable = true;
    }
}
