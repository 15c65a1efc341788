/*
 * Runs the whole game as a state machine: Update switches on the State value each frame, reads key
 * and mouse input and moves between narrative, walking, fishing, mini-game, shop, fish dex and
 * ending states. Timed steps run as coroutines that set the next state when their wait ends. Guard
 * flags or stored Coroutine handles stop Update from starting the same coroutine twice. Fish, rod
 * and opening text come from the shared Database, and the animator integer "line" on the speech
 * text is the counter that every narrative coroutine reads and advances. A separate
 * PrefabFishDisplay component fills one fish dex entry's name and sprite when it starts.
 */
using UnityEngine;
using System;
using UnityEngine.SceneManagement;
using System.Net.NetworkInformation;
using UnityEngine.UI;
using System.Collections.Generic;
using TMPro;
using UnityEngine.Animations;
using UnityEngine.Events;
using System.Collections;
using UnityEngine.Rendering;
using Unity.VisualScripting;

/// <summary>
/// Narrative to NarrativeEnd loop through the opening text, Fishing through DisplayFish form the
/// catch cycle, Shopping and InShop run the store, and FishDex and FishDexCloseUp show the
/// collection.
/// </summary>
public enum State { Narrative, 
                    NarrativeActive,
                    NarrativeEnd, 
                    Start,
                    Walking,
                    CanFish,
                    CanShop,
                    Fishing,
                    FishOnLine,
                    MiniGame,
                    Shopping,
                    FishCaught,
                    DisplayFish,
                    InShop,
                    FishDex,
                    FishDexCloseUp,
                    Ending };

public class FishingController : MonoBehaviour
{
    /// <summary>
    /// Start overwrites this with Narrative. It is public, so it can be read or assigned from
    /// outside as well as through SetState.
    /// </summary>
    public State state = State.Start;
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
    /// <summary>
    /// Arrow speed multiplier for the mini-game, replaced by the current rod's level each time a
    /// fish bites.
    /// </summary>
    public int speed = 5;
    public Database data;
    /// <summary>
    /// Index into data.rods that also shifts the catch bands in WaitForFish, where 0 picks
    /// even-indexed fish and any other value picks odd-indexed fish.
    /// </summary>
    public int currentRodIndex = 0;
    public Fish currentFish;
    /// <summary>
    /// Ids of fish met so far; a Contains check before each Add keeps duplicates out.
    /// </summary>
    public List<int> collectedFish = new List<int>();
    public int page = 0;
    public int money = 0;
    /// <summary>
    /// Seconds each narrative or ending line stays up before the next step.
    /// </summary>
    public float NARRATIVE_WAIT = 1.0f;
    /// <summary>
    /// True while StartNarrative runs from the Narrative state, so that Update does not start it
    /// again every frame.
    /// </summary>
    private bool narrativeRunning;
    /// <summary>
    /// Keeps doNextLine to one running instance while the state is NarrativeEnd.
    /// </summary>
    private bool nextLineRunning;
    private bool endingStarted;
    /// <summary>
    /// Handle of the running WaitForFish. Null means no cast is waiting, which allows a new cast
    /// and lets the cancel path skip its cleanup.
    /// </summary>
    private Coroutine fishWait;
    /// <summary>
    /// Handle of the running CatchFish; while it is non-null, mouse releases in the mini-game are
    /// ignored.
    /// </summary>
    private Coroutine catchWait;

    void Start()
    {
        // Hides all fishing and fish dex UI so that the game opens on the narrative only.
        bar.SetActive(false);
        arrow.SetActive(false);
        timer.SetActive(false);
        description.SetActive(false);
        fishDisplay.SetActive(false);
        fishDescription.SetActive(false);
        fishDexMenu.SetActive(false);
        fishDexCloseUp.SetActive(false);
        voice.Play();

        // The first Update in this state starts the opening text.
        state = State.Narrative;


    }

    // Update is called once per frame
    void Update()
    {
        switch (state)
        {
            case State.Narrative :
                if (!narrativeRunning)
                {
                    // The flag is set before the coroutine starts; StartNarrative clears it after
                    // its wait.
                    narrativeRunning = true;
                    StartCoroutine(StartNarrative());
                }
                break;

            case State.NarrativeActive:
                if (Input.GetKeyDown(KeyCode.Space))
                {
                    // Trace with line at 0: this call shows openingText[0] again, and on the next
                    // frame doNextLine sets line to 1 and still shows openingText[0]. The
                    // following Space press then shows openingText[1].
                    StartCoroutine(StartNarrative());
                    state = State.NarrativeEnd;
                }
                break;

            case State.NarrativeEnd:
                // doNextLine also rechecks the state itself before doing anything.
                if (!nextLineRunning)
                    StartCoroutine(doNextLine());
                break;

            case State.Start:

                // Walking has no input handling in this switch, so it changes only through
                // SetState or the public field.
                if (Input.GetKeyDown(KeyCode.S))
                {
                    state = State.Walking;
                }
                break;

            case State.Walking:

                break;

            case State.CanFish:
                if (Input.GetKeyDown(KeyCode.Space))
                {
                    state = State.Fishing;
                    FishingDescription();
                }
                break;

            case State.Fishing:
                // While fishWait is set, Space is ignored, so only one wait runs per cast.
                if (Input.GetKeyDown(KeyCode.Space) && fishWait == null)
                {
                    timer.SetActive(true);
                    bar.SetActive(true);

                    fishWait = StartCoroutine(WaitForFish());
                }

                // C cancels fishing: any running wait is stopped and its timer and bar are hidden
                // before the state returns to CanFish.
                if (Input.GetKeyDown(KeyCode.C))
                {
                    if (fishWait != null)
                    {
                        StopCoroutine(fishWait);
                        // StopCoroutine skips WaitForFish's own cleanup, so the handle must be
                        // cleared here or later casts stay blocked.
                        fishWait = null;
                        timer.SetActive(false);
                        bar.SetActive(false);
                    }
                    state = State.CanFish;
                    description.SetActive(false);

                }
                break;

            case State.FishOnLine:
                // This state lasts only one frame: the rod level becomes the arrow speed, and then
                // the mini-game starts. An index outside data.rods throws.
                speed = data.rods[currentRodIndex].level;
                description.SetActive(false);
                SetState(State.MiniGame);

                break;

            case State.MiniGame:

               
                Vector3 currentPosition = arrow.transform.position;
                // Vertical mouse movement is scaled by speed and frame time. For example, speed 3,
                // Mouse Y 2 and deltaTime 0.02 move the arrow up 0.12, and the clamp keeps it
                // between -4 and 3.55.
                currentPosition.y += speed * Input.GetAxis("Mouse Y") * Time.deltaTime;
                currentPosition.y = Mathf.Clamp(currentPosition.y, -4f, 3.55f);
                arrow.transform.position = currentPosition;
                

                if (Input.GetMouseButtonUp(0) && catchWait == null)
                {
                    // The catch window is exclusive at both ends. With the clamp floor at -4, the
                    // reachable window runs from -4 up to just under -1.5.
                    float barMin = -4.31f;
                    float barMax =  -1.5f;
                    if (arrow.transform.position.y > barMin && arrow.transform.position.y < barMax)
                    {
                        pullvoice.Play();
                        catchWait = StartCoroutine(CatchFish());
                        // The state stays MiniGame until CatchFish sets FishCaught, and catchWait
                        // blocks a second start in the meantime.
                        break;

                    }
                    // A miss returns to Fishing with fishWait already null, so Space can cast
                    // again at once.
                    state = State.Fishing;
                    break;
                }
                break;

            case State.FishCaught:
                if (Input.GetKeyDown(KeyCode.Space))
                {
                    
                        Debug.Log(currentFish);
                        fishName.GetComponent<TextMeshPro>().text = currentFish.name;
                        fishDescription.GetComponent<TextMeshPro>().text = currentFish.description;
                        string image = currentFish.image;
                        // Resources.Load returns null when no asset matches the path, which leaves
                        // the renderer without a sprite.
                        Sprite sprite = Resources.Load<Sprite>(image);
                        fishImage.sprite = sprite;

                        fishDescription.SetActive(true);
                        fishDisplay.SetActive(true);

                        if (!collectedFish.Contains(currentFish.id))
                        {
                            collectedFish.Add(currentFish.id);
                        }
                        // Every reveal pays the sell value, including repeat catches of an already
                        // collected fish.
                        AddMoney(currentFish.sell);

                        state = State.DisplayFish;
                    
                }
                break;

            case State.DisplayFish:
                if (Input.GetKeyDown(KeyCode.Space))
                {        
     
                        
                        // Space casts again straight away, with the fishing description shown.
                        state = State.Fishing;
                        FishingDescription();
                        
                    
                }
                else if (Input.GetKeyDown(KeyCode.S))
                {
                    // S drops the current fish and hides all fishing UI before returning to Start.
                    currentFish = null;
                    state = State.Start;
                    

                    fishDescription.SetActive(false);
                    fishDisplay.SetActive(false);
                    bar.SetActive(false);
                    arrow.SetActive(false);
                    timer.SetActive(false);
                    description.SetActive(false);

                }
                break;

            case State.CanShop:

                if (Input.GetKeyDown(KeyCode.Space))
                {

                    state = State.Shopping;


                }
                break;

            case State.Shopping :

                // Shopping lasts one frame: it opens the store and refreshes the money label, then
                // waits in InShop for S.
                state = State.InShop;

                UILayer.SetActive(true);
                store.SetActive(true);

                moneyUI.text = "$" + money.ToString();
                moneyUI.ForceMeshUpdate();

                break;

            case State.InShop:
                if (Input.GetKeyDown(KeyCode.S))
                {
                    UILayer.SetActive(false);
                    store.SetActive(false);
                    state = State.Start;
                }
                break;

            case State.FishDex:
                if (Input.GetKeyDown(KeyCode.C))
                {
                    
                    fishDexMenu.SetActive(false);
                    state = State.Start;
                }
                break;

            case State.FishDexCloseUp:
                // Logs every fish id and the current fish on each frame while the close-up is
                // open; C returns to the dex list.
                foreach (var fish in data.fish)
                {
                    Debug.Log(fish.id.ToString());
                    Debug.Log(currentFish);

                }
                if (Input.GetKeyDown(KeyCode.C))
                {
                    fishDexCloseUp.SetActive(false);
                    state = State.FishDex;
                }
               
                break;

            case State.Ending :

                if (!endingStarted)
                {
                    // Nothing here resets this flag, so the ending runs only once.
                    endingStarted = true;
                    StartCoroutine(EndingNarrative());
                }

                break;
           
               
                
        }
    }
    /// <summary>
    /// Shows the opening line for the animator's current line value without advancing it, waits
    /// NARRATIVE_WAIT, then clears narrativeRunning and switches to NarrativeActive to wait for
    /// Space. Values 0 to 11 map to openingText at the same index, so openingText needs twelve
    /// entries for them; any other value leaves the text unchanged.
    /// </summary>
    IEnumerator StartNarrative()
    {
  
            // Get a reference to the animator component of the object
            Animator textAnimator = speechText.GetComponent<Animator>();

            // Get the current ammount of dialogue shown
            int currentLine = textAnimator.GetInteger("line");

            // Display desired text
            

            switch (currentLine)
            {
            case 0:
                speechText.text = data.openingText[0];
                break;
            case 1:
                speechText.text = data.openingText[1];
                break;
            case 2:
                speechText.text = data.openingText[2];
                break;
            case 3:
                speechText.text = data.openingText[3];
                break;
            case 4:
                speechText.text = data.openingText[4];
                break;
            case 5:
                speechText.text = data.openingText[5];
                break;
            case 6:
                speechText.text = data.openingText[6];
                break;
            case 7:
                speechText.text = data.openingText[7];
                break;
            case 8:
                speechText.text = data.openingText[8];
                break;
            case 9:
                speechText.text = data.openingText[9];
                break;
            case 10:
                speechText.text = data.openingText[10];
                break;
            case 11:
                speechText.text = data.openingText[11];
                break;
            default:
                break;

            }

            yield return new WaitForSeconds(NARRATIVE_WAIT);

            // When started from NarrativeActive, this still sets NarrativeActive after the wait,
            // alongside the doNextLine started in the same step.
            narrativeRunning = false;
            state = State.NarrativeActive;
        

    }

    IEnumerator doNextLine()
    {
        if(state == State.NarrativeEnd)
        {
            nextLineRunning = true;
            // Get a reference to the animator component of the object
            Animator textAnimator = speechText.GetComponent<Animator>();

            // Get the current ammount of dialogue shown
            int currentLine = textAnimator.GetInteger("line");

            // Increase the dialogue and change the animation and text
            currentLine++;
            // The animator parameter is the only store of the line count and is shared with
            // StartNarrative and EndingNarrative.
            textAnimator.SetInteger("line", currentLine);

            switch (currentLine)
            {
                case 1:
                    speechText.text = data.openingText[0];
                    break;
                case 2:
                    speechText.text = data.openingText[1];
                    break;
                case 3:
                    speechText.text = data.openingText[2];
                    break;
                case 4:
                    speechText.text = data.openingText[3];
                    break;
                case 5:
                    speechText.text = data.openingText[4];
                    break;
                case 6:
                    speechText.text = data.openingText[5];
                    break;
                case 7:
                    speechText.text = data.openingText[6];
                    break;
                case 8:
                    speechText.text = data.openingText[7];
                    break;
                case 9:
                    speechText.text = data.openingText[8];
                    break;
                case 10:
                    speechText.text = data.openingText[9];
                    break;
                case 11:
                    speechText.text = data.openingText[10];
                    break;
                case 12:
                    speechText.text = data.openingText[11];
                    break;
                default:
                    break;

            }

           
            yield return new WaitForSeconds(NARRATIVE_WAIT);
            nextLineRunning = false;
            state = State.NarrativeActive;
        }
    }

    /// <summary>
    /// Only assigns the field; no UI is shown or hidden, and the next Update acts on the new state.
    /// </summary>
    public void SetState(State state)
    {
        this.state = state;

    }

    /// <summary>
    /// Only shows the description; the C cancel path and a bite hide it again.
    /// </summary>
    void FishingDescription()
    {

        description.SetActive(true);
    }

    /// <summary>
    /// Plays the wait animation and cast sound, waits 3.5 seconds, picks a fish from a roll and the
    /// rod index, records its id, hides the timer, bar and description, then clears fishWait and
    /// moves to FishOnLine. data.fish needs at least six entries. For example, rod 2 with a roll of
    /// 40 lands in the 31-55 band and gives fish[3].
    /// </summary>
    IEnumerator WaitForFish()
    {
        timer.GetComponent<Animator>().Play("FishWaitAni");
        casting.Play();

        yield return new WaitForSeconds(3.5f);

        // Integer Range excludes the upper bound, so the roll is 0 to 99.
        int randomNumber = UnityEngine.Random.Range(0, 100);

        
            // Each rod index lowers every band by 10. Rod 0: 0-50 gives fish[0], 51-75 fish[2],
            // 76-99 fish[4]. Rod 1: 0-40 fish[1], 41-65 fish[3], 66-99 fish[5].
            if (randomNumber >= 0 && randomNumber <= 50 - currentRodIndex * 10)
            {
                if (currentRodIndex == 0)
                {
                    currentFish = data.fish[0];
                }
                else
                    currentFish = data.fish[1];
            }


            else if (randomNumber >= 51 - currentRodIndex * 10 && randomNumber <= 75 - currentRodIndex * 10)
            {

                if (currentRodIndex == 0)
                {
                    currentFish = data.fish[2];
                }
                else
                    currentFish = data.fish[3];

            }
            else
            {

                if (currentRodIndex == 0)
                {
                    currentFish = data.fish[4];
                }
                else
                    currentFish = data.fish[5];
            }



            // The fish joins collectedFish when it bites, whether or not the mini-game is won.
            if (!collectedFish.Contains(currentFish.id))
            {
                if (!collectedFish.Contains(currentFish.id))
                {
                    collectedFish.Add(currentFish.id);
                }  
            }
            
            
        

        timer.SetActive(false);
        bar.SetActive(false);
        description.SetActive(false);

        // The handle is cleared before the state change so that a later Fishing state accepts a
        // new cast.
        fishWait = null;
        SetState(State.FishOnLine);
    }
    /// <summary>
    /// Hides the arrow and bar and waits 2 seconds while the state stays MiniGame, then clears
    /// catchWait and moves to FishCaught for the reveal.
    /// </summary>
    IEnumerator CatchFish()
    {
        arrow.SetActive(false);
        bar.SetActive(false);
        
        yield return new WaitForSeconds(2.0f);

        catchWait = null;
        SetState(State.FishCaught);
    }
    /// <summary>
    /// Shows each ending line in order for NARRATIVE_WAIT seconds and advances the animator line
    /// counter once per line from wherever the opening narrative left it, then blanks the speech
    /// text.
    /// </summary>
    IEnumerator EndingNarrative()
    {
        string[] endingText = new string[] { "*HACK* Thanks for subscribing to my goonerfishing channel",
                                             "I didn't spend $35 on my PC to make outrageous YouTube clickbait!",
                                             "I only begrudingly tolerated your presence because I am using this exhaustive",
                                             "game development cycle to raise awareness about my addiction.",
                                             "Does it seem unrealistic to go from 24 to 7 viewers in a month?",
                                             "Keep in mind I don't have a very visible GoonPal yet to convert people to my cause.",
                                             "It is going to take YEARS for me to get enough of a following to get sponsored.",
                                             "But I know that I am onto something.",
                                             "these people are joining in droves to form my movement.",
                                             "Starting with these three.",
                                             "Marlow",
                                             "Tobin",
                                             "Cedric",
                                             "And even some details that I changed in the story to make us more unique.",
                                             "Tobin is NOT missing a leg, and",
                                             "I am the one that broke Garry's Mod..."
                                             };

        Animator textAnimator = speechText.GetComponent<Animator>();

        // Get the current ammount of dialogue shown
        int currentLine = textAnimator.GetInteger("line");

        // Increase the dialogue and change the animation and text
        for (int i = 0; i < endingText.Length; i++)
        {
            currentLine++;
            textAnimator.SetInteger("line", currentLine);
            
            speechText.text = endingText[i];
            
            yield return new WaitForSeconds(NARRATIVE_WAIT);


        }
        speechText.text = "";
    }

    /// <summary>
    /// Adds the amount to money, with negative values subtracting and no lower bound, and redraws
    /// the label at once. For example, money 20 and AddMoney(15) show $35.
    /// </summary>
    public void AddMoney(int ammount)
    {
        money += ammount;
        moneyUI.text = "$" + money.ToString();
        moneyUI.ForceMeshUpdate();
    }
}

/// <summary>
/// Fills one fish dex entry on Start: the label gets the fish name, and dexfishImage gets the
/// sprite loaded from the fish's image path. fish must be assigned before Start runs, or the first
/// line throws.
/// </summary>
public class PrefabFishDisplay : MonoBehaviour
{
    public Fish fish;
    public TextMeshPro FishDexText;
    public TextMeshPro text;
    public GameObject fishName;
    public GameObject fishDescription;
    public SpriteRenderer dexfishImage;
    public SpriteRenderer fishImage;
    
    public void Start()
    {
        FishDexText.text = fish.name;
        string image = fish.image;
        Sprite sprite = Resources.Load<Sprite>(image);
        dexfishImage.sprite = sprite;

    }
}
