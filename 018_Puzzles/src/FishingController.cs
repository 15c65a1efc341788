/*
 * Runs the game's state machine every frame. It holds the current State, moves between walking,
 * fishing, shopping and FishDex states based on the fisherman's x position and key presses, and
 * toggles UI objects to match. SetState hides the shared panels before storing the new state, and
 * Update then shows again, on each frame, whatever that state needs. Fishing is a chain: F starts
 * the StartFishing coroutine, which calls GotABite to enter FishOnLine. There an arrow bounces
 * until E lands it in range (CaughtAFish) or the timer runs out (LostAFish). Data is parsed from
 * embedded JSON in Start, and other scripts read and change page, money, collectedFish and
 * currentRodIndex.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using Newtonsoft.Json;
using System.Collections;
using UnityEngine.UI;

public class FishingController : MonoBehaviour
{
    /// <summary>
    /// Other scripts read this each frame to decide whether their clicks apply; change it through
    /// SetState so the shared panels are reset.
    /// </summary>
    public State state;

    /// <summary>
    /// Seconds left to land a bite; GotABite sets it to between 3 and 5, and the FishOnLine block
    /// counts it down every frame.
    /// </summary>
    private float fishTime;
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
    private Animator fishermanAnimator;

    public AudioSource voice;
    public AudioSource casting;
    public AudioSource pullvoice;

    /// <summary>
    /// An index into data.rods, not a rod id. Index 0 is the free rod. GetRandomFish caps fish
    /// level by this rod's level, and both the F purchase here and StoreBuyButton increment it.
    /// </summary>
    public int currentRodIndex = 0;
    /// <summary>
    /// Ids of caught fish; each catch appends, so repeats are kept. PrefabFishDisplay checks
    /// membership to choose between the real sprite and the "_fill" sprite.
    /// </summary>
    public List<int> collectedFish = new List<int>();
    /// <summary>
    /// Zero-based FishDex page, changed by FishDexPageChange and reset to 0 when Escape leaves the
    /// FishDex.
    /// </summary>
    public int page = 0;
    private int pageSize = 4;
    /// <summary>
    /// Signed arrow speed, either speed or -speed, in units per second.
    /// </summary>
    private int velocity;
    public int speed;
    public Database data;


    public Fish currentFish;
    /// <summary>
    /// Change this through AddMoney so the money UI text stays in step.
    /// </summary>
    public int money = 0;

    //End game stuff
    bool gameend = false;

    //Npc delayed dialogue
    public float NARRATIVE_WAIT = 0.5f;
    void Start()
    {
        // JSON whose keys match the Database, Rod and Fish fields. Rods are listed in rising
        // price, so index order is upgrade order.
        var DatabaseFile =
            "{\r\n" +
            "    \"rods\": [\r\n" +
            "        {\r\n" +
            "            \"id\": 1,\r\n" +
            "            \"name\": \"basic rod\",\r\n" +
            "            \"description\": \"Description Fishing rod 1\",\r\n" +
            "            \"image\": \"rod1\",\r\n" +
            "            \"level\": 1,\r\n" +
            "            \"price\": 0\r\n" +
            "        },\r\n" +
            "        {\r\n" +
            "            \"id\": 2,\r\n" +
            "            \"name\": \"Okayish Rod\",\r\n" +
            "            \"description\": \"This Rod is just OK, but better than yours.\",\r\n" +
            "            \"image\": \"rod2\",\r\n" +
            "            \"level\": 2,\r\n" +
            "            \"price\": 50\r\n" +
            "        },\r\n" +
            "        {\r\n" +
            "            \"id\": 3,\r\n" +
            "            \"name\": \"Bestest Rod\",\r\n" +
            "            \"description\": \"The bestest rod eva.\",\r\n" +
            "            \"image\": \"rod3\",\r\n" +
            "            \"level\": 3,\r\n" +
            "            \"price\": 200\r\n" +
            "        }\r\n" +
            "    ],\r\n" +
            "    \"fish\": [\r\n" +
            "        {\r\n" +
            "            \"id\": 1,\r\n" +
            "            \"name\": \"Sword Fish\",\r\n" +
            "            \"description\": \"This Fish is sharp\",\r\n" +
            "            \"image\": \"Swordfish\",\r\n" +
            "            \"level\": 1,\r\n" +
            "            \"weight\": 10,\r\n" +
            "            \"sell\": 5\r\n" +
            "        },\r\n" +
            "        {\r\n" +
            "            \"id\": 2,\r\n" +
            "          \"name\": \"Clown Fish\",\r\n" +
            "            \"description\": \"This fish is still clowning around\",\r\n" +
            "            \"image\": \"Clownfish\",\r\n" +
            "            \"level\": 1,\r\n" +
            "            \"weight\": 8,\r\n" +
            "            \"sell\": 10\r\n" +
            "        },\r\n" +
            "        {\r\n" +
            "            \"id\": 3,\r\n" +
            "            \"name\": \"Rat Fish?\",\r\n" +
            "            \"description\": \"Must be running from something\",\r\n" +
            "            \"image\": \"Rat\",\r\n" +
            "            \"level\": 1,\r\n" +
            "            \"weight\": 12,\r\n" +
            "            \"sell\": 15\r\n" +
            "        },\r\n" +
            "        {\r\n" +
            "            \"id\": 4,\r\n" +
            "            \"name\": \"Cat Fish\",\r\n" +
            "            \"description\": \"Its chasing something\",\r\n" +
            "            \"image\": \"Catfish\",\r\n" +
            "            \"level\": 2,\r\n" +
            "            \"weight\": 9,\r\n" +
            "            \"sell\": 25\r\n" +
            "        },\r\n" +
            "        {\r\n" +
            "            \"id\": 5,\r\n" +
            "            \"name\": \"Trumpet fish\",\r\n" +
            "            \"description\": \"Doot Doot\",\r\n" +
            "            \"image\": \"TrumpetFish\",\r\n" +
            "            \"level\": 2,\r\n" +
            "            \"weight\": 11,\r\n" +
            "            \"sell\": 50\r\n" +
            "        },\r\n" +
            "        {\r\n" +
            "            \"id\": 6,\r\n" +
            "            \"name\": \"Sergent Major Fish\",\r\n" +
            "            \"description\": \"This fish has seen some stuff\",\r\n" +
            "            \"image\": \"Sergentmajor\",\r\n" +
            "            \"level\": 2,\r\n" +
            "            \"weight\": 7,\r\n" +
            "            \"sell\": 75\r\n" +
            "        },\r\n" +
            "        {\r\n" +
            "            \"id\": 7,\r\n" +
            "            \"name\": \"Hammerhead fish\",\r\n" +
            "            \"description\": \"I can finally fix these nails.\",\r\n" +
            "            \"image\": \"Hammerhead\",\r\n" +
            "            \"level\": 3,\r\n" +
            "            \"weight\": 13,\r\n" +
            "            \"sell\": 350\r\n" +
            "        },\r\n" +
            "        {\r\n" +
            "            \"id\": 8,\r\n" +
            "            \"name\": \"Man Fish\",\r\n" +
            "            \"description\": \"Tags say to return to 42 wallaby way, sydney\",\r\n" +
            "            \"image\": \"ManFish\",\r\n" +
            "            \"level\": 3,\r\n" +
            "            \"weight\": 6,\r\n" +
            "            \"sell\": 200\r\n" +
            "        },\r\n" +
            "        {\r\n" +
            "            \"id\": 9,\r\n" +
            "            \"name\": \"Placeholder Fish\",\r\n" +
            "            \"description\": \"Someone forgot to draw a fish\",\r\n" +
            "            \"image\": \"Fish\",\r\n" +
            "            \"level\": 3,\r\n" +
            "            \"weight\": 14,\r\n" +
            "            \"sell\": 50\r\n" +
            "        }\r\n" +
            "    ],\r\n" +
            "  \"openingText\": [\r\n" +
            "      \"It's been 6 years since my family was taken from me.\",\r\n" +
            "      \"We thought we were safe….\",\r\n" +
            "      \"we were so wrong.\",\r\n" +
            "      \"I'm a different man now.\",\r\n" +
            "      \"Stronger, fitter and Much. More.\",\r\n" +
            "      \"Vengeful.\",\r\n" +
            "      \"I''ve bided my time, perfecting my skills\",\r\n" +
            "      \"and now it's time for me to take revenge\",\r\n" +
            "      \"on the creatures that ruined my life.\",\r\n" +
            "      \"Those gods forsaken FISH.\",\r\n" +
            "      \"Im now fighting back in the only way I know how…….\"\r\n" +
            "  ],\r\n" +
            "  \"speechBubbles\": [\r\n" +
            "      \"I'll get you fish…\",\r\n" +
            "      \"Hmmmm\",\r\n" +
            "      \"It's a good day for revenge\",\r\n" +
            "      \"For my family, I will fish\",\r\n" +
            "      \"I've gotta catch them all\"\r\n" +
            "  ],\r\n" +
            "  \"shopKeeperBubbles\": [\r\n" +
            "      \"Best supplies on this wharf\"\r\n" +
            "  ]\r\n" +
            "\r\n" +
            "}\r\n" +
            "\r\n";
        // Must run before Update reads data; Unity calls Start before this component's first
        // Update.
        data = JsonConvert.DeserializeObject<Database>(DatabaseFile);
        fishermanAnimator = fisherman.GetComponent<Animator>();

        Debug.Log(data);

    }

    /// <summary>
    /// Hides the description, fish display, bar, FishDex menu, close-up and speech bubble, and
    /// shows the UI layer, so every state begins from the same screen. The description text is only
    /// hidden, not cleared, and Update turns on the needed panels again on later frames.
    /// </summary>
    public void SetState(State state)
    {
        description.SetActive(false);
        fishDisplay.SetActive(false);
        bar.SetActive(false);
        fishDexMenu.SetActive(false);
        fishDexCloseUp.SetActive(false);
        speechBubble.SetActive(false);
        UILayer.SetActive(true);
        this.state = state;
    }

    // Update is called once per frame
    void Update()
    {
        // Only Walking, CanFish and CanShop react to position, so fishing, the shop or the FishDex
        // are never interrupted by it. Crossing x = 3 toggles Walking and CanFish, and crossing -3
        // toggles Walking and CanShop. The tests are strict, so at exactly 3 or -3 the state stays
        // as it is.
        if(fisherman.transform.position.x > 3  && state == State.Walking )
        {
            SetState(State.CanFish);
            Debug.Log("can fish");
        }

        if (fisherman.transform.position.x < 3  && state == State.CanFish)
        {
            SetState(State.Walking);
            Debug.Log("walking");
        }

        if (fisherman.transform.position.x < -3 && state == State.Walking)
        {
            SetState(State.CanShop);
            Debug.Log("can shop");
        }

        if (fisherman.transform.position.x > -3 && state == State.CanShop)
        {
            SetState(State.Walking);
            Debug.Log("walking");
        }


        // Narrative becomes NarrativeActive at once so the coroutine starts only once.
        // NarrativeActive then keeps the bubble shown and the UI layer hidden every frame,
        // overriding SetState.
        if (state == State.Narrative)
        {

            SetState(State.NarrativeActive);
             StartCoroutine(StartNarrative());

        }

        if (state == State.NarrativeActive)
        {
            speechBubble.SetActive(true);
            UILayer.SetActive(false);
        }

        // StartNarrative sets NarrativeEnd after its last line; this moves to Start, schedules one
        // random speech bubble and sets the "Start" animator flag.
        if (state == State.NarrativeEnd)
        {
            SetState(State.Start);
            StartCoroutine(RandomSpeech());
            narrativeAnimation.SetBool("Start", true);

        }

        if (state == State.Start)
        {
            description.SetActive(true);
            description.GetComponent<TextMeshPro>().text = "Press F to start fishing";
        }

        if (state == State.CanFish)
        {
            description.SetActive(true);
            description.GetComponent<TextMeshPro>().text = "Press F to start fishing again";
        }

        if (state == State.FishOnLine)
        {
            bar.SetActive(true);
            description.SetActive(true);
            timer.GetComponent<TextMeshPro>().text = "You have "+ System.Math.Round(fishTime) +" seconds remaining.";



            // The arrow bounces between x 0.4 and 6.4: past either edge, velocity is pointed back
            // inward. The check comes before the move, so the arrow can overshoot an edge by up to
            // one frame's step.
            if (arrow.transform.position.x > 6.4)
            {
                velocity = -1 * speed;
            }
            else if (arrow.transform.position.x < 0.4)
            {
                velocity = speed;
            }

            // Scaled by frame time: at speed 4 and 60 fps, each frame moves about 0.067 units.
            arrow.transform.position += new Vector3(velocity * Time.deltaTime, 0);

            fishTime -= Time.deltaTime;

            // LostAFish sets Walking, so from the next frame this block no longer runs.
            if (fishTime <= 0)
            {
                LostAFish();
            }

            // E with the arrow strictly between 2.7 and 4.089 catches the fish, and E anywhere
            // else loses it. With no key pressed, neither branch runs.
            if (Input.GetKeyDown(KeyCode.E) && arrow.transform.position.x > 2.7f && arrow.transform.position.x < 4.089f)
            {
                CaughtAFish();
            }
            else if (Input.GetKeyDown(KeyCode.E))
            {
                LostAFish();
            }



        }

        if (state == State.Fishing)
        {
            description.SetActive(true);

        }

        if (state == State.FishCaught)
        {
            fishDisplay.SetActive(true);
        }

        if (state == State.FishDex)
        {
            fishermanAnimator.SetBool("IsWalking", false);

            fishDexMenu.SetActive(true);
            // Slices data.fish by page. For example, page 2 with 9 fish skips 8 and takes 1.
            var window = data.fish.Skip(page * pageSize).Take(pageSize).ToList();

            // On a short page, slots past the window are given null.
            try
            {
                // The slot objects are found by name on every frame. If one is missing, the
                // exception is caught and logged, and the slots after it keep their previous fish.
                GameObject.Find("Fish 1").GetComponent<PrefabFishDisplay>().fish = window.ElementAtOrDefault(0);
                GameObject.Find("Fish 2").GetComponent<PrefabFishDisplay>().fish = window.ElementAtOrDefault(1);
                GameObject.Find("Fish 3").GetComponent<PrefabFishDisplay>().fish = window.ElementAtOrDefault(2);
                GameObject.Find("Fish 4").GetComponent<PrefabFishDisplay>().fish = window.ElementAtOrDefault(3);
            }
            catch (Exception)
            {
                Debug.Log("couldnt update fish");
            }

        }

        if (state == State.InShop)
        {
            fishermanAnimator.SetBool("IsWalking", false);

        }

        if (state == State.FishDexCloseUp)
        {

            fishDexCloseUp.SetActive(true);
        }

        if (state == State.CanShop)
        {
            description.SetActive(true);

            // After the secret is bought, only the closing line is shown.
            if(gameend)
            {
                description.GetComponent<TextMeshPro>().text = "I'm the fish that killed your family.";
                return;
            }

            // On the last rod, for example index 2 of 3 rods, the offer is the 2000-cost secret.
            // Otherwise the next rod at index + 1 is offered, with wording that depends on whether
            // money covers its price.
            if (currentRodIndex >= data.rods.Count - 1)
            {  
                if (money < 2000) { description.GetComponent<TextMeshPro>().text = "Secret. Cost: 2000"; }
                else description.GetComponent<TextMeshPro>().text = "Press F to buy the secret. Cost: 2000";
            }
            else
            {
                var nextRod = data.rods[currentRodIndex + 1];


                if (money < nextRod.price) { description.GetComponent<TextMeshPro>().text = "The next rod, " + nextRod.name + ". Cost: " + nextRod.price + " come back when you have the money!";  }

                else description.GetComponent<TextMeshPro>().text = "Press F to buy the next rod, " + nextRod.name + ". Cost: "+ nextRod.price;

               
            }



        }

        //BUTTON LISTENERS

        if (state == State.FishDex && Input.GetKeyDown(KeyCode.Escape))
        {
            // Resets the page so the next opening starts on the first page.
            page = 0;
            SetState(State.Walking);

        }

        if (state == State.FishDexCloseUp && Input.GetKeyDown(KeyCode.Escape))
        {
            fishDexCloseUp.SetActive(true);
            SetState(State.FishDex);
        }


        if ((state == State.CanFish || state == State.Start) && Input.GetKeyDown(KeyCode.F))
        {
            Debug.Log("You've Started Fishing");
            // The text is set before SetState, which only hides the description; the Fishing block
            // shows it again next frame with this text intact.
            description.GetComponent<TextMeshPro>().text = "Waiting for a fish...";
            SetState(State.Fishing);
            // CanFish and Start are left here, so a second F press cannot start a second
            // coroutine.
            StartCoroutine(StartFishing());
          

        }


        if (state == State.FishCaught && Input.GetKeyDown(KeyCode.Escape))
        {
            fishermanAnimator.SetBool("FishCaught", false);
            SetState(State.Walking);
        }

        if (state == State.DisplayFish && Input.GetKeyDown(KeyCode.Escape))
        {

            SetState(State.Walking);
        }

        // Uses the same branches as the CanShop text above. For example, at index 0 with money 60,
        // rod 2 costs 50: money becomes 10 and the index becomes 1. On the last rod it deducts
        // 2000 and sets gameend, and the state stays CanShop.
        if (state == State.CanShop && Input.GetKeyDown(KeyCode.F))
        {

            if(currentRodIndex >= data.rods.Count - 1 &&  money < 2000) { return;  }

            if (currentRodIndex >= data.rods.Count - 1)
            {
                AddMoney(-2000);
                gameend = true;
            }
            else
            {
                var nextRod = data.rods[currentRodIndex + 1];

                if(money < nextRod.price) { return; }

                AddMoney(-nextRod.price);

                currentRodIndex++;

            }

        }

    }

    /// <summary>
    /// Plays the looping voice while showing each opening line for NARRATIVE_WAIT seconds; 11 lines
    /// at 0.5 take 5.5 seconds. It then stops the voice and sets NarrativeEnd so Update can
    /// continue.
    /// </summary>
    IEnumerator StartNarrative()
    {
        voice.loop = true;
        voice.Play();

        foreach(var line in data.openingText)
        {
            Debug.Log(line);
            speechText.text = line;
            yield return new WaitForSeconds(NARRATIVE_WAIT);
        }

        voice.loop = false;
        voice.Stop();
        SetState(State.NarrativeEnd);
    }

    /// <summary>
    /// The integer Random.Range excludes its upper bound, so the wait is 8 to 11 seconds. The
    /// bubble then shows for 5 seconds. Ordering by new Guids shuffles the list, and FirstOrDefault
    /// gives null on an empty list.
    /// </summary>
    IEnumerator RandomSpeech()
    {
        yield return new WaitForSeconds(UnityEngine.Random.Range(8,12));

        speechBubble.SetActive(true);
        voice.Play();
        var msg = data.speechBubbles.OrderBy(x => Guid.NewGuid()).FirstOrDefault();

        Debug.Log(msg);

        speechText.text = msg;

        yield return new WaitForSeconds(5);
        speechBubble.SetActive(false);


    }

    /// <summary>
    /// Clears the bite and finished flags before casting so the animator starts again from the
    /// cast. Random.Range(3, 5) on ints waits 3 or 4 seconds, then the bite flag shows for 1 second
    /// before GotABite.
    /// </summary>
    IEnumerator StartFishing()
    {
        casting.Play();
        fishermanAnimator.SetBool("GotABite", false);
        fishermanAnimator.SetBool("FinishedFishing", false);

        fishermanAnimator.SetBool("BeginCasting",true);

        yield return new WaitForSeconds(UnityEngine.Random.Range(3, 5));

        fishermanAnimator.SetBool("BeginCasting", false);
        fishermanAnimator.SetBool("GotABite", true);

        yield return new WaitForSeconds(1);

        GotABite();
        
    }

    /// <summary>
    /// Places the arrow at a whole-number x from 1 to 4, because the integer overload excludes 5.
    /// It then starts the arrow moving right and draws a float time from 3 to 5 before entering
    /// FishOnLine.
    /// </summary>
    void GotABite()
    {
        pullvoice.Play();
        description.GetComponent<TextMeshPro>().text = "You've Got a Bite! Press E when the arrow is in the blue zone to catch the fish!";

        arrow.transform.position = new Vector3(UnityEngine.Random.Range(1, 5), 0, arrow.transform.position.z);
        velocity = speed;

        fishTime = UnityEngine.Random.Range(3f, 5f);
        SetState(State.FishOnLine);
    }

    /// <summary>
    /// The sprite is loaded from Resources by the fish's image name. The sell value is added at
    /// once; for example, a Clown Fish adds 10.
    /// </summary>
    void CaughtAFish()
    {
        fishermanAnimator.SetBool("FishCaught", true);
        SetState(State.FishCaught);

        Fish f = GetRandomFish();
        currentFish = f;

        fishName.GetComponent<TextMeshPro>().text = "You got a "+ f.name +"!";
        fishDescription.GetComponent<TextMeshPro>().text = f.description;

        fishImage.sprite = Resources.Load<Sprite>(f.image);

        AddMoney(f.sell);

        collectedFish.Add(f.id);


    }

    /// <summary>
    /// Negative amounts subtract, which is how purchases pay.
    /// </summary>
    public void AddMoney(int ammount)
    {
        money += ammount;
        moneyUI.text = ""+ money;
    }

    /// <summary>
    /// Keeps only fish whose level is at or below the current rod's level, so the basic rod at
    /// level 1 yields only ids 1 to 3. It then shuffles by Guid and takes the first; First throws
    /// if none qualify.
    /// </summary>
    private Fish GetRandomFish()
    {
        var currentRod = data.rods[currentRodIndex];

        var randomFish = data.fish.Where(f => f.level <= currentRod.level).OrderBy(elem => Guid.NewGuid()).First();

        return randomFish;

    }

    /// <summary>
    /// The message is written before SetState hides it. If the fisherman stands past x = 3, the
    /// next frame switches Walking to CanFish, which replaces the text.
    /// </summary>
    void LostAFish()
    {
        fishermanAnimator.SetBool("GotABite", false);
        fishermanAnimator.SetBool("FinishedFishing", true);

        description.GetComponent<TextMeshPro>().text = "You Lost The Fish! Press F to start fishing again.";

        SetState(State.Walking);
    }

}
