/*
 * Shrinks the player over time and loses the game unless the player evolves in time.
 * ReducePlayerScale shrinks the player for up to 10 seconds, or until isReducing is cleared. It
 * then chains into checkEvolve, which gives another 10-second window. Touching this object or a
 * sideEvolver sets isEvolve and restarts the cycle. If the window runs out, the lose sequence
 * runs. The static flags are shared with Powerup, BossNextPart and sideEvolver.
 */
using System.Collections;
using UnityEngine;

public class Evolver : MonoBehaviour
{
    [SerializeField] private Vector3 OriginalScale;
    [SerializeField] private Vector3 reductionScale = new Vector3(0.07f, 0.07f, 0.07f);
    [SerializeField] private GameObject playerrr;
    private Player player;
    public static bool isReducing = true;
    public static float nextTime = 10f;
    public static bool isPowerup = false;
    public static bool isEvolve;

    private Canvas _canvas;
    private Coroutine reduceCoroutine;

    private void Start()
    {
        isReducing = true;
        player = FindObjectOfType<Player>();
        // The scale recorded here is what a pickup restores the player to later.
        if (player != null) OriginalScale = player.transform.localScale;

        _canvas = FindObjectOfType<Canvas>();
        StartScaling();
    }

    public void StartScaling()
    {
        // Stopping the previous run keeps two shrink loops from stacking.
        if (reduceCoroutine != null)
        {
            StopCoroutine(reduceCoroutine);
        }
        reduceCoroutine = StartCoroutine(ReducePlayerScale());
    }

    private IEnumerator ReducePlayerScale()
    {
        float elapsedTime = 0f;
        // With the default 0.07 per second over 10 seconds, each axis drops by about 0.7, so a
        // scale of 1 ends near 0.3.
        while (elapsedTime < 10f && isReducing)
        {
            if (player != null) player.transform.localScale -= reductionScale * Time.deltaTime;
            elapsedTime += Time.deltaTime;
            yield return null;
        }

        // Clearing the flag here also covers an early exit caused by Powerup.
        isReducing = false;
        yield return StartCoroutine(checkEvolve());
    }

    private IEnumerator checkEvolve()
    {
        float elapsedTime = 0f;
        // The flag is reset, so only a pickup during this window can save the player.
        isEvolve = false;

        while (elapsedTime < 10f)
        {
            if (isEvolve)
                yield break;

            elapsedTime += Time.deltaTime;
            yield return null;
        }

        destroyplayer();
    }

    private void OnTriggerEnter2D(Collider2D collision)
    {
        if (collision.tag == "Player")
        {
            // Setting this flag makes any pending checkEvolve window exit without a loss.
            isEvolve = true;
            isReducing = true;
            nextTime = Time.time + 20f;
            // The collider's transform is restored here, not the cached player's, so the object
            // that entered gets the original size.
            collision.transform.localScale = OriginalScale;
            StartScaling();
        }
    }

    private void destroyplayer()
    {
        if (!isEvolve)
        {
            if (_canvas != null) _canvas.GetComponent<gamelose>().onGameLose();
            Destroy(playerrr, 2f);
        }
    }
}
