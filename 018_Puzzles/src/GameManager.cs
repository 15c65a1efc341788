using UnityEngine;

/// <summary>
/// The runner's side of the game manager: the first click starts the run, falling off ends it for good.
/// </summary>
public partial class GameManager : MonoBehaviour
{
    public static GameManager instance;

    public bool isgamestarted;
    private bool isgameover;

    private void Awake()
    {
        Instance = this;
        instance = this;
    }

    private void Update()
    {
        if (!isgamestarted && !isgameover && Input.GetMouseButtonDown(0))
            isgamestarted = true;
    }

    public void gameover()
    {
        isgamestarted = false;
        isgameover = true;
    }
}
