/*
 * Shows joke text in a left and a right speech bubble and keeps the cooldown that Ability reads.
 * joke starts a bubble sequence and Update ticks blubTime. While no monologue runs, untilPoint
 * advances timer and later hides both bubbles, and delayJoke waits on that same timer to show the
 * punch line.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using System;

public class BarkSystem : MonoBehaviour
{
    /// <summary>
    /// Cooldown in seconds: a positive value means a joke is running, and zero or below lets
    /// Ability start another.
    /// </summary>
    public float blubTime;
    public float timer;
    public string[] shortPuns;
    public string[] buildUps;
    public string[] punchLine;
    public string[] monologe;

    public float monoTimer;
    public float monoTime;
    public int monoPlace;

    public GameObject blubr;
    public GameObject blubl;
    public TextMeshProUGUI textl;
    public TextMeshProUGUI textr;

    public int lastBuildUP;
    public float mid;

    public void joke(int type)
    {
        switch (type)
        {
            case 1: // Sets off fast joke
                AudioManager.Instance.PlayAudioEvent(AudioManager.AudioEventNames.Fast_Joke);
                var punIndex = UnityEngine.Random.Range(0, shortPuns.Length);
                blubl.SetActive(true);
                textl.text = shortPuns[punIndex];
                textr.text = "";
                break;
            case 2: // Sets off double-stage joke
                // Integer Range excludes its upper bound, so the index runs from 0 to Length-2. A
                // pick exactly three above the last one is rerolled once.
                var buildUpIndex = UnityEngine.Random.Range(0, buildUps.Length - 1);
                if (lastBuildUP + 3 == buildUpIndex)
                {
                    buildUpIndex = UnityEngine.Random.Range(0, buildUps.Length - 1);
                }
                textl.text = buildUps[buildUpIndex];
                blubl.SetActive(true);
                // The punch line is later read at this same index, so punchLine must line up with
                // buildUps.
                lastBuildUP = buildUpIndex;
                AudioManager.Instance.PlayAudioEvent(AudioManager.AudioEventNames.Two_Stage_Setup);
                StartCoroutine(delayJoke());
                break;
            case 3: // Monologue
                blubr.SetActive(true);
                timer = 0;
                isMono = true;
                monoPlace = 0;
                textr.text = monologe[monoPlace];
                monoTimer = 0;
                AudioManager.Instance.PlayAudioEvent(AudioManager.AudioEventNames.Monolouge);
                break;
        }
    }

    private void Start()
    {
        mid = 0;
        lastBuildUP = 100;
        blubTime = 0;
        monoTimer = 0;
    }
    private void Update()
    {
        // Positive values count down each frame and stop at zero or below. A value of exactly -1,
        // or any value while timeScale is not 1, is still decremented. Example: 3 after a
        // two-stage joke reaches about zero after 3 seconds.
        if (blubTime <= 0 && blubTime != -1 && Time.timeScale == 1)
        {
        }
        else
        {
            blubTime -= Time.deltaTime;
        }
        if (isMono == false)
        {
            untilPoint();
        }
        if (monoPlace >= monologe.Length - 1)
        {
            untilDone();
        }
    }
    public IEnumerator delayJoke()
    {
        // timer grows in untilPoint only while the left bubble shows, so the punch line appears
        // about 1.5 s after the build-up.
        yield return new WaitUntil(() => timer >= 1.5f);
        AudioManager.Instance.PlayAudioEvent(AudioManager.AudioEventNames.Two_Stage_Resolution);
        Debug.Log("after");
        textr.text = punchLine[lastBuildUP];
        blubr.SetActive(true);
    }
    public void untilPoint()
    {
        if (blubl.activeSelf && timer < 3f)
        {
            timer += Time.deltaTime;
        }
        if (timer >= 3f)
        {
            mid += Time.deltaTime;
            // timer stops near 3, so mid must reach about 5 before mid - timer >= 2 holds. With
            // the cooldown finished, both bubbles close roughly 8 s after they appear.
            if (mid >= 1.5 && blubTime <= 0 && (mid - timer) >= 2)
            {
                blubl.SetActive(false);
                blubr.SetActive(false);
                timer = 0;
                mid = 0;
            }
        }
    }
    public bool isMono;
    public void untilDone()
    {
        if (blubr.activeSelf == false)
        {
            AudioManager.Instance.PlayAudioEvent(AudioManager.AudioEventNames.MonoEnd);
            isMono = false;
        }
        if (blubr.activeSelf && timer < 3f)
        {
            timer += Time.deltaTime;
        }
        if (timer >= 3f)
        {
            mid += Time.deltaTime;
            if (mid >= 1.5 && (mid - timer) >= 2)
            {

                blubr.SetActive(false);
                timer = 0;
                mid = 0;
            }
        }
    }
}
