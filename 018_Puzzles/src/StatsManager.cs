/*
 * Persistent singleton that holds the simulation settings chosen on the menu and the run totals
 * that are shown later. Menu buttons call the public Set methods, which store one setting and
 * recolour their button group so the chosen button is highlighted. While the home screen is up,
 * FixedUpdate copies slider values into their labels. StartSimulation freezes the slider values
 * into fields and then either loads the visual scene or, in console mode, swaps to the run panel
 * and spawns a runner object. Because the object survives scene loads, other scenes read its
 * fields through the static instance.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UnityEngine.Events;

public class StatsManager : MonoBehaviour
{
    /// <summary>
    /// Static handle that other scripts and scenes use to read settings and totals; it is assigned
    /// in Awake.
    /// </summary>
    public static StatsManager instance;
    /// <summary>
    /// Toggled by VisualisationOn and VisualisationOff, and read only by StartSimulation to choose
    /// between loading the visual scene and running in place.
    /// </summary>
    bool visualisation = true;
    public Image setupScreen,advScreen;
    public bool largeCommunity;
    /// <summary>
    /// True from Awake until StartSimulation; while it is true, FixedUpdate keeps the setup labels
    /// in sync with their sliders.
    /// </summary>
    bool homeScreen;
    /// <summary>
    /// The defaults equal the values stored by the 1x and Med buttons: speed 1, compGain 8, compImp
    /// 1 and prefAttach 1.
    /// </summary>
    public float speed = 1f, compGain = 8f, compImp = 1f, prefAttach = 1f;
    public bool running;
    public Image runScreen;
    public NonSimulationScript runPrefab;
    public Text runNumber, runTitle;
    public Button visualisationButton, consoleButton;
    public Dropdown roundTypeDropdown;
    /// <summary>
    /// Copied from the UI controls in StartSimulation; roundType is the index selected in the
    /// dropdown.
    /// </summary>
    public int numVoters, numRounds, networkSize, roundType;
    public float alphaValue;
    public bool analysis;
    public bool setChance;
    public Slider numVoterSlider;
    public Text numVoterText;
    public Slider numRoundsSlider;
    public Text numRoundsText;
    public Slider networkSlider;
    public Text numNetworkText;
    public Button autoButton,analysisButton,button1x,button2x,button100x,compAvgLow,compAvgMed,compAvgHigh,
            compImpNone,compImpLow,compImpMed,compImpHigh,prefAttachNone,prefAttachLow,prefAttachMed,prefAttachHigh;
    public Slider alphaSlider;
    public Text alphaText;

    /// <summary>
    /// StartSimulation zeroes round, correct, incorrect and highestPowerTotal, and StatsUIHandler
    /// divides the totals by numRounds to show averages.
    /// </summary>
    public int round, correct, incorrect;
    public float numGurusTotal, highestPowerTotal;
    public double avgCompetenceTotal;

    void Awake()
    {
        if (instance == null)
        {
            instance = this;
        }
        //If there is already an instance and it's not `this` instance, destroy the old one so only this one remains
        else if (instance != this)
        {
            Destroy(instance.gameObject);
            instance = this;
        }
        // Every new instance starts on the home screen with no run in progress.
        homeScreen = true;
        running = false;
        // Keeps the settings and totals alive across LoadScene calls, so the simulation and stats
        // scenes can read them.
        DontDestroyOnLoad(gameObject);

    }

    /// <summary>
    /// Runs once per physics step rather than once per frame, so the labels refresh at the fixed
    /// timestep.
    /// </summary>
    void FixedUpdate()
    {
        if (homeScreen)
        {
            numVoterText.text = numVoterSlider.value.ToString();
            numRoundsText.text = numRoundsSlider.value.ToString();
            // Tying the network slider's maximum to the voter count keeps networkSize no larger
            // than numVoters, because a Unity Slider clamps its value when its maximum drops.
            networkSlider.maxValue = numVoterSlider.value;
            numNetworkText.text = networkSlider.value.ToString();
            // The slider holds a whole-number percentage, so 35 shows as 0.35; StartSimulation
            // uses the same scaling.
            alphaText.text =(alphaSlider.value/100).ToString();
        }
        if(running)
        {
            // Reads round through the static instance, so the label shows whatever value has been
            // written into that field during the run.
            runNumber.text = instance.round.ToString();
        }
    }

    
    public void StartSimulation()
    {
        round = 0;
        correct = 0;
        incorrect = 0;
        highestPowerTotal = 0f;
        // Leaving the home screen stops FixedUpdate from overwriting the setup labels.
        homeScreen = false;
        // The casts truncate the float slider values, so 42.0 becomes 42.
        numVoters = (int)numVoterSlider.value;
        numRounds = (int)numRoundsSlider.value;
        networkSize = (int)networkSlider.value;
        alphaValue = alphaSlider.value/100;
        roundType = roundTypeDropdown.value;
        if (visualisation)
        {
            // With 60 or more voters, the large-community flag is set for the visual scene; this
            // method only ever sets it to true.
            if (numVoters >= 60)
            {
                largeCommunity = true;
            }
            SceneManager.LoadScene("SimulationScene");
        }
        else if (!visualisation)
        {
            // Moves the setup panel aside and puts the run panel where the setup panel was, using
            // the same swap that OpenAdvSettings uses for the advanced panel.
            setupScreen.GetComponent<RectTransform>().anchoredPosition = new Vector2(1146.8f, 0);
            runScreen.GetComponent<RectTransform>().anchoredPosition = new Vector2(146.8f, -2.4f);
            runTitle.text = "Simulating " + numRounds.ToString() + " Votes";
            // Set before spawning so that FixedUpdate starts showing the round counter.
            running = true;
            // The spawned prefab carries out the run without a scene change, while this object
            // keeps its run panel on screen.
            Instantiate(runPrefab, new Vector3(0, 0, 0), Quaternion.identity);
        }
    }

    public void Cancel()
    {
        SceneManager.LoadScene("MenuScene");
    }

    public void VisualisationOn()
    {
        visualisation = true;
        // The highlight colour marks the chosen option and white marks the others; every button
        // group in this class follows this scheme.
        visualisationButton.GetComponent<Image>().color = new Color(0.6f, 1f, 0.9f);
        consoleButton.GetComponent<Image>().color = new Color(1f, 1f, 1f);
        // Visual mode caps voters and rounds at 100 each, and the sliders clamp any higher current
        // value down.
        numVoterSlider.maxValue = 100;
        numRoundsSlider.maxValue = 100;
    }

    public void VisualisationOff()
    {
        visualisation = false;
        visualisationButton.GetComponent<Image>().color = new Color(1f, 1f, 1f);
        consoleButton.GetComponent<Image>().color = new Color(0.6f, 1f, 0.9f);
        // Console mode allows up to 1000 voters and 10000 rounds.
        numVoterSlider.maxValue = 1000;
        numRoundsSlider.maxValue = 10000;
    }

    /// <summary>
    /// Each Set method stores one value and recolours its group so that only the pressed button is
    /// highlighted.
    /// </summary>
    public void SetSpeed1x()
    {
        button1x.GetComponent<Image>().color = new Color(0.6f, 1f, 0.9f);
        button2x.GetComponent<Image>().color = new Color(1f, 1f, 1f);
        button100x.GetComponent<Image>().color = new Color(1f, 1f, 1f);
        speed = 1f;
    }

    public void SetSpeed2x()
    {
        button1x.GetComponent<Image>().color = new Color(1f, 1f, 1f);
        button2x.GetComponent<Image>().color = new Color(0.6f, 1f, 0.9f);
        button100x.GetComponent<Image>().color = new Color(1f, 1f, 1f);
        speed = 2f;
    }
    public void SetSpeed100x()
    {
        button1x.GetComponent<Image>().color = new Color(1f, 1f, 1f);
        button2x.GetComponent<Image>().color = new Color(1f, 1f, 1f);
        button100x.GetComponent<Image>().color = new Color(0.6f, 1f, 0.9f);
        speed = 100f;
    }

    public void SetCompAvgLow()
    {
        compAvgLow.GetComponent<Image>().color = new Color(0.6f, 1f, 0.9f);
        compAvgMed.GetComponent<Image>().color = new Color(1f, 1f, 1f);
        compAvgHigh.GetComponent<Image>().color = new Color(1f, 1f, 1f);
        // compGain takes only 4, 8 or 12 here, which are the exact cases that StatsUIHandler
        // labels Low, Med and High.
        compGain = 4;
    }
    public void SetCompAvgMed()
    {
        compAvgLow.GetComponent<Image>().color = new Color(1f, 1f, 1f);
        compAvgMed.GetComponent<Image>().color = new Color(0.6f, 1f, 0.9f);
        compAvgHigh.GetComponent<Image>().color = new Color(1f, 1f, 1f);
        compGain = 8;
    }
    public void SetCompAvgHigh()
    {
        compAvgLow.GetComponent<Image>().color = new Color(1f, 1f, 1f);
        compAvgMed.GetComponent<Image>().color = new Color(1f, 1f, 1f);
        compAvgHigh.GetComponent<Image>().color = new Color(0.6f, 1f, 0.9f);
        compGain = 12;
    }

    public void SetCompImpNone()
    {
        compImpNone.GetComponent<Image>().color = new Color(0.6f, 1f, 0.9f);
        compImpLow.GetComponent<Image>().color = new Color(1f, 1f, 1f);
        compImpMed.GetComponent<Image>().color = new Color(1f, 1f, 1f);
        compImpHigh.GetComponent<Image>().color = new Color(1f, 1f, 1f);
        // compImp takes 0, 0.5, 1 or 2; each of these is exactly representable as a float, so the
        // equality cases in StatsUIHandler's switch match them.
        compImp = 0;
    }
    public void SetCompImpLow()
    {
        compImpNone.GetComponent<Image>().color = new Color(1f, 1f, 1f);
        compImpLow.GetComponent<Image>().color = new Color(0.6f, 1f, 0.9f);
        compImpMed.GetComponent<Image>().color = new Color(1f, 1f, 1f);
        compImpHigh.GetComponent<Image>().color = new Color(1f, 1f, 1f);
        compImp = 0.5f;
    }
    public void SetCompImpMed()
    {
        compImpNone.GetComponent<Image>().color = new Color(1f, 1f, 1f);
        compImpLow.GetComponent<Image>().color = new Color(1f, 1f, 1f);
        compImpMed.GetComponent<Image>().color = new Color(0.6f, 1f, 0.9f);
        compImpHigh.GetComponent<Image>().color = new Color(1f, 1f, 1f);
        compImp = 1;
    }
    public void SetCompImpHigh()
    {
        compImpNone.GetComponent<Image>().color = new Color(1f, 1f, 1f);
        compImpLow.GetComponent<Image>().color = new Color(1f, 1f, 1f);
        compImpMed.GetComponent<Image>().color = new Color(1f, 1f, 1f);
        compImpHigh.GetComponent<Image>().color = new Color(0.6f, 1f, 0.9f);
        compImp = 2;
    }

    public void SetPrefAttachNone()
    {
        prefAttachNone.GetComponent<Image>().color = new Color(0.6f, 1f, 0.9f);
        prefAttachLow.GetComponent<Image>().color = new Color(1f, 1f, 1f);
        prefAttachMed.GetComponent<Image>().color = new Color(1f, 1f, 1f);
        prefAttachHigh.GetComponent<Image>().color = new Color(1f, 1f, 1f);
        // prefAttach uses the same four values as compImp, and StatsUIHandler labels them the same
        // way.
        prefAttach = 0;
    }
    public void SetPrefAttachLow()
    {
        prefAttachNone.GetComponent<Image>().color = new Color(1f, 1f, 1f);
        prefAttachLow.GetComponent<Image>().color = new Color(0.6f, 1f, 0.9f);
        prefAttachMed.GetComponent<Image>().color = new Color(1f, 1f, 1f);
        prefAttachHigh.GetComponent<Image>().color = new Color(1f, 1f, 1f);
        prefAttach = 0.5f;
    }
    public void SetPrefAttachMed()
    {
        prefAttachNone.GetComponent<Image>().color = new Color(1f, 1f, 1f);
        prefAttachLow.GetComponent<Image>().color = new Color(1f, 1f, 1f);
        prefAttachMed.GetComponent<Image>().color = new Color(0.6f, 1f, 0.9f);
        prefAttachHigh.GetComponent<Image>().color = new Color(1f, 1f, 1f);
        prefAttach = 1;
    }
    public void SetPrefAttachHigh()
    {
        prefAttachNone.GetComponent<Image>().color = new Color(1f, 1f, 1f);
        prefAttachLow.GetComponent<Image>().color = new Color(1f, 1f, 1f);
        prefAttachMed.GetComponent<Image>().color = new Color(1f, 1f, 1f);
        prefAttachHigh.GetComponent<Image>().color = new Color(0.6f, 1f, 0.9f);
        prefAttach = 2;
    }

    public void SetAuto()
    {
        // analysis is only stored here; nothing in this class reads it.
        analysis = false;
        autoButton.GetComponent<Image>().color = new Color(0.6f, 1f, 0.9f);
        analysisButton.GetComponent<Image>().color = new Color(1f, 1f, 1f);
    }

    public void SetAnalysis()
    {
        analysis = true;
        autoButton.GetComponent<Image>().color = new Color(1f, 1f, 1f);
        analysisButton.GetComponent<Image>().color = new Color(0.6f, 1f, 0.9f);
    }

    public void OpenAdvSettings()
    {
        // Open and Close swap the anchored positions of the two panels, so calling Close after
        // Open puts the setup screen back.
        setupScreen.GetComponent<RectTransform>().anchoredPosition = new Vector2(1146.8f, 0);
        advScreen.GetComponent<RectTransform>().anchoredPosition = new Vector2(146.8f, -2.4f);
    }

    public void CloseAdvSettings()
    {
        advScreen.GetComponent<RectTransform>().anchoredPosition = new Vector2(1146.8f, 0);
        setupScreen.GetComponent<RectTransform>().anchoredPosition = new Vector2(146.8f, -2.4f);
    }

    public void ExitSimulation()
    {
        // Application.Quit has no effect when running inside the Unity editor.
        Application.Quit();
    }
}
