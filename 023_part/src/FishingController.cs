/*
 * Central game component that keeps the current State, scene references, the database, collected
 * fish and money. Its coroutines, started with StartCoroutine, drive the opening narrative, replay
 * the opening lines, slide the fisher sprite and show the ending. StartState and SetState share
 * the state field: StartState checks it before each narrative line, so setting NarrativeEnd cuts
 * the sequence short. AddMoney keeps the money total and its label in step.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Random = System.Random;
using TMPro;


/// <summary>
/// Phases of play; StartState moves through NarrativeActive to Start, and setting NarrativeEnd
/// during its loop stops the narrative early.
/// </summary>
public enum State
{
    Narrative, NarrativeActive,
    NarrativeEnd, 
    Start, Walking, CanFish, CanShop, Fishing, FishOnLine, MiniGame, Shopping, FishCaught,
    DisplayFish, InShop, FishDex, FishDexCloseUp, Ending
}

public partial class FishingController : MonoBehaviour
{
    public State state;
    public GameObject bar;
    public GameObject arrow;
    public GameObject timer;
    public GameObject description;
    public GameObject fishDisplay;
    public GameObject fishName;
    public SpriteRenderer fishImage;
    public GameObject fishDescription;
    public GameObject fishDexMenu;
    public GameObject fishDexCloseUp;
    
    
    public TextMeshProUGUI moneyUI;
    
    public GameObject store;
    
    public TextMeshPro speechText;
    public GameObject speechBubble;

    public GameObject UILayer;
    
    public GameObject fisherman;

    public Animator narrativeAnimation;
    public AudioSource voice;
    public AudioSource casting;
    public AudioSource pullvoice;

    public int speed = 1;
    
    /// <summary>
    /// Source of the lines every coroutine below iterates; openingText must be filled before they
    /// run, or the foreach throws on a null list.
    /// </summary>
    public Database data;

    public int currentRodIndex;

    public Fish currentFish;

    public List<int> collectedFish;
    public int page = 0;
    
    public int money;
    
    /// <summary>
    /// Seconds each line stays up in StartState and GameStart; Ending uses a fixed one second
    /// instead.
    /// </summary>
    public float NARRATIVE_WAIT;


    /// <summary>
    /// Plain setter; assigning NarrativeEnd while StartState runs makes its loop break at the next
    /// check.
    /// </summary>
    public void SetState(State state)
    {
        this.state = state;
    }

    private IEnumerator StartState()
    {
        // Set first so that only a later NarrativeEnd assignment can end the loop early.
        state = State.NarrativeActive;
        timer.SetActive(false);

        narrativeAnimation.SetTrigger("StartNarrative");
        
        foreach (var narrativeText in data.openingText)
        {
            // Checked after each wait, so a skip takes effect once the current line's wait ends;
            // the remaining lines are not shown.
            if (state == State.NarrativeEnd) break;
            DisplayNarrativeText(narrativeText);
            // Lines starting with the head1 object tag start the voice clip and speaking
            // animation; any other line stops both.
            if (narrativeText.StartsWith("<object=\"head1\""))
            {
                voice.Play();
                narrativeAnimation.SetTrigger("FishersSpeaking");
            }
            else
            {
                narrativeAnimation.SetTrigger("StopSpeaking");
                voice.Stop();
            }
            yield return new WaitForSeconds(NARRATIVE_WAIT);
        }
        
        // Reached whether the loop finished or broke, so the end trigger and the switch to Start
        // happen in both cases.
        narrativeAnimation.SetTrigger("EndNarrative");
        
        state = State.Start;
        
        // Sets the text to opaque black before hiding it; Ending later turns it back on in white.
        description.GetComponent<TextMeshPro>().faceColor = new Color32(0, 0, 0, 255);
        description.SetActive(false);
        fisherman.SetActive(false);
    
        speechText.text = "Next rod at..";
        
    }

    IEnumerator GameStart()
    {
        Debug.Log("OPEN START FUNCTION");
        timer.SetActive(false);
        
        // Shows every opening line with no skip check and no voice or animation handling.
        foreach (var EndingText in data.openingText)
        {
                DisplayNarrativeText(EndingText);
                yield return new WaitForSeconds(NARRATIVE_WAIT);
        }
    }
    
    IEnumerator MoveFisher()
    {
        Debug.Log("OPEN Move Fisher");
        int i = 0;
        GameObject Fisher = GameObject.Find("FisherStatic");
        // One fixed step per frame for 100 frames shifts the object by (-1, -1) in total; how long
        // that takes depends on frame rate.
        while (i < 100)
        {
            Fisher.transform.position += new Vector3(-0.01f, -0.01f, 0f);
            i++;
            yield return null;
        }
    }

    /// <summary>
    /// The label is rebuilt from the running total, e.g. money 10 then AddMoney(5) shows 15.
    /// </summary>
    public void AddMoney(int ammount)
    {
        money += ammount;
        moneyUI.text = $"Rödpengar {money}";
    }

    IEnumerator Ending()
    {
        // Makes the description visible in opaque white, reversing the state StartState left it
        // in.
        description.SetActive(true);
        description.GetComponent<TextMeshPro>().faceColor = new Color32(255, 255, 255, 255);

        yield return new WaitForSeconds(1);
        
        foreach (var EndingText in data.openingText)
        {
            DisplayNarrativeText(EndingText);
            yield return new WaitForSeconds(1);
        }
    }
}
