/*
 * Runs the visible liquid-democracy simulation as a chain of coroutines. Spawn places voters,
 * Delegations sets up their networks and calls GuruOrDelegator on each, and Votes tallies guru
 * votes weighted by power, shows the result and adds totals to StatsManager. After each round,
 * Votes calls NextRun, which removes all voters and spawns a fresh set, or in repeated mode
 * NextVote, which walks the same voters back and lets gurus review. When analysis is on, each
 * stage pauses behind a prompt until Update sees the space key. Update also refreshes the agent
 * panel opened by DisplayAgentStats.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using System;
using MathNet.Numerics.Distributions;

public class LiquidDemocracy : MonoBehaviour {
    /// <summary>
    /// Rounds played so far, counted from zero; the label adds one, and reaching numRuns loads the
    /// stats scene.
    /// </summary>
    private int numRuns;
    private int run;
    /// <summary>
    /// True when StatsManager.roundType is 0, meaning every round respawns new voters instead of
    /// reusing them.
    /// </summary>
    private bool oneShot;
    
    private int numVoters;
    public VoterHandler voterPrefab;
    private VoterHandler[] voters;

    public Camera camera;
    private Vector3 cameraStart;

    public TextMesh optionA;
    public TextMesh optionB;
    private Color colourA;
    private Color colourB;
    /// <summary>
    /// Either 0 or 1, drawn each time voters get a new vote; it only decides which option label
    /// shows the right tally.
    /// </summary>
    private int correctOption;

    public UnityEngine.UI.Text roundText;
    public UnityEngine.UI.Text progressText;
    /// <summary>
    /// Set by Update while space is held; each analysis pause clears it first, then polls it every
    /// 0.1 seconds.
    /// </summary>
    private bool progress;

    public Image agentStatsScreen;
    private bool displaying;
    private VoterHandler displayedAgent;
    public UnityEngine.UI.Text voterIDText;
    public UnityEngine.UI.Text typeText;
    public UnityEngine.UI.Text competenceText;
    public UnityEngine.UI.Text perceivedText;
    public UnityEngine.UI.Text powerText;
    public UnityEngine.UI.Text correctText;
    public UnityEngine.UI.Text incorrectText;
    public UnityEngine.UI.Text delegateText;
    public UnityEngine.UI.Text guruText;
    public UnityEngine.UI.Text delegatorsText;
    public UnityEngine.UI.Text directText;

    void Start()
    {
        numVoters = StatsManager.instance.numVoters;

        numRuns = StatsManager.instance.numRounds;

        if(StatsManager.instance.roundType == 0) {
            oneShot = true;
        } else {
            oneShot = false;
        }

        // Large communities get a higher camera start, and NextRun and NextVote restore this
        // position after Votes has moved the camera.
        if(StatsManager.instance.largeCommunity) {
            camera.transform.position = new Vector3(0, 20.2f, -34);
        }
        cameraStart = camera.transform.position;

        colourA = optionA.color;
        colourB = optionB.color;
        roundText.text = "Voting Round: "+(run+1).ToString()+"/"+numRuns.ToString();
        progressText.enabled = false;
        voters = new VoterHandler[numVoters];

        StartCoroutine(Spawn());
    }

    /// <summary>
    /// One-shot mode: removes every voter, resets both option labels to their letters and colours,
    /// and reruns Spawn, or loads the stats scene once numRuns rounds are done.
    /// </summary>
    void NextRun() {
        run++;
        // Closes the agent panel at every round change, so Update stops reading a voter that may
        // be removed next.
        HideAgentStats();
        roundText.text = "Voting Round: "+(run+1).ToString()+"/"+numRuns.ToString();
        if(run < numRuns) {
            camera.transform.position = cameraStart;
            foreach(VoterHandler v in voters) {
                v.Remove();
            }
            optionA.text = "A";
            optionA.color = colourA;
            optionB.text = "B";
            optionB.color = colourB;
            voters = new VoterHandler[numVoters];
            StartCoroutine(Spawn());
        } else {
            SceneManager.LoadScene("StatsScene");
        }
    }


    /// <summary>
    /// Repeated mode: the same voters return to their start positions, a new correct option is
    /// drawn, and gurus may reconsider before everyone gets a new vote.
    /// </summary>
    IEnumerator NextVote()
    {
        run++;
        roundText.text = "Voting Round: "+(run+1).ToString()+"/"+numRuns.ToString();
        if(run < numRuns) {
            camera.transform.position = cameraStart;
            foreach(VoterHandler v in voters) {
                v.ReturnToStart();
            }
            bool doneReturning  = false;
            // Polls once every 1/speed seconds until no voter reports moving; at speed 2 that is
            // every half second.
            while(!doneReturning) {
                doneReturning = true;
                for(int i = 0; i < numVoters; i++) {
                    if(voters[i].moving) {
                        doneReturning = false;
                    }
                }
                yield return new WaitForSeconds(1/StatsManager.instance.speed);
            }
            
            optionA.text = "A";
            optionA.color = colourA;
            optionB.text = "B";
            optionB.color = colourB;
            yield return new WaitForSeconds(1/StatsManager.instance.speed);
            if(StatsManager.instance.analysis) {
                progressText.enabled = true;
                progress = false;
                while(!progress){
                    yield return new WaitForSeconds(0.1f);
                }
            }
            progressText.enabled = false;

            // The copy is sorted ascending by perceived competence and then reversed, so index 0
            // holds the voter with the highest perceived competence; voters itself keeps spawn
            // order.
            VoterHandler[] votersByComp = new VoterHandler[numVoters];
            Array.Copy(voters, votersByComp, numVoters);
            Array.Sort(votersByComp, delegate(VoterHandler x, VoterHandler y) {         
                return (x.percievedCompetence.CompareTo(y.percievedCompetence));
            });
            Array.Reverse(votersByComp);

            correctOption = UnityEngine.Random.Range(0,2);
            foreach(VoterHandler voter in voters) {
                // Only gurus review, each followed by a short pause, and each does so before its
                // own NewVote with the freshly drawn correctOption.
                if(voter.IsGuru()) {
                    voter.ReviewVote(votersByComp);
                    yield return new WaitForSeconds(0.2f/StatsManager.instance.speed);
                }   
                voter.NewVote(correctOption);
            }

            yield return new WaitForSeconds(1/StatsManager.instance.speed);
            StartCoroutine(Votes());
        } else {
            SceneManager.LoadScene("StatsScene");
        }
    }

    /// <summary>
    /// Places numVoters instances on a grid centred on the origin, 3 units apart, one every
    /// 0.1/speed seconds, then hands over to Delegations.
    /// </summary>
    IEnumerator Spawn()
    {
        if(StatsManager.instance.analysis) {
            progressText.enabled = true;
            progress = false;
            while(!progress){
                yield return new WaitForSeconds(0.1f);
            }
        }
        progressText.enabled = false;

        int voterID = 0;
        // Competence samples come from a Gamma distribution with shape 1, which is an exponential,
        // and rate 1/compGain.
        Gamma gammaDistribution = new Gamma(1, 1/StatsManager.instance.compGain);
        
        int rowSize;
        if(numVoters < 30) {
            rowSize = 5;
        } else if(numVoters < 60) {
            rowSize = 10;
        } else {
            rowSize = 20;
        }

        // For 23 voters: rowSize 5, numRows = ceil(4.6) = 5, x runs from -6 to 6, rows sit at z 6,
        // 3, 0, -3, -6, and the last row holds 23 % 5 = 3 voters.
        int numRows = (int) Math.Ceiling((float)numVoters / (float)rowSize);
        float xStartPos = 3 * -((rowSize / 2f) - 0.5f); 
        float zStartPos = 3 * ((numRows / 2f) - 0.5f);

        for(int i = 0; i < numRows; i++) {
            int rowVoters = rowSize;
            // Only a partial last row is shortened; when numVoters divides evenly, every row is
            // full.
            if(i==numRows-1 && numVoters%rowSize!=0) {  
                rowVoters = numVoters%rowSize;
            }
            for(int j = 0; j < rowVoters; j++) {
                yield return new WaitForSeconds(0.1f/StatsManager.instance.speed);
                voters[voterID] = Instantiate(voterPrefab, new Vector3(xStartPos + j*3, 2.9f, zStartPos - i*3), Quaternion.identity);
                double comp = gammaDistribution.Sample();
                voters[voterID].SetupVoter(voterID, comp, StatsManager.instance.speed, StatsManager.instance.prefAttach, StatsManager.instance.compImp, StatsManager.instance.alphaValue, this);
                voterID++;
            }
        }
        yield return new WaitForSeconds(3/StatsManager.instance.speed);

        StartCoroutine(Delegations());
    }

    /// <summary>
    /// Every voter's SetupNetwork receives the full array before any voter decides its role, and
    /// the competence ranking is built after that.
    /// </summary>
    IEnumerator Delegations() {
        if(StatsManager.instance.analysis) {
            progressText.enabled = true;
            progress = false;
            while(!progress){
                yield return new WaitForSeconds(0.1f);
            }
        }
        progressText.enabled = false;
        foreach(VoterHandler voter in voters) {
            voter.SetupNetwork(StatsManager.instance.networkSize, voters);
        }

        VoterHandler[] votersByComp = new VoterHandler[numVoters];
        Array.Copy(voters, votersByComp, numVoters);
        Array.Sort(votersByComp, delegate(VoterHandler x, VoterHandler y) {         
            return (x.percievedCompetence.CompareTo(y.percievedCompetence));
        });
        Array.Reverse(votersByComp);

        correctOption = UnityEngine.Random.Range(0,2);
        for(int i = 0; i < numVoters; i++) {
            yield return new WaitForSeconds(0.1f/StatsManager.instance.speed);
            // NewVote runs before GuruOrDelegator for each voter, one voter every 0.1/speed
            // seconds, in spawn order.
            voters[i].NewVote(correctOption);
            voters[i].GuruOrDelegator(votersByComp);
        }

        yield return new WaitForSeconds(3/StatsManager.instance.speed);

        StartCoroutine(Votes());
    }


    /// <summary>
    /// Only gurus cast, each adding its power to right or wrong; a vote of 0 counts as wrong and
    /// any other value as right.
    /// </summary>
    IEnumerator Votes()
    {
        if(StatsManager.instance.analysis) {
            progressText.enabled = true;
            progress = false;
            while(!progress){
                yield return new WaitForSeconds(0.1f);
            }
        }
        progressText.enabled = false;

        int numGurus = 0;
        int highestPower = 0;
        double avgCompetence = 0;
        int right = 0;
        int wrong = 0;

        int vote, power;

        for(int i = 0; i < numVoters; i++) {
            if(voters[i].IsGuru()) {
                numGurus++;

                yield return new WaitForSeconds(0.5f/StatsManager.instance.speed);
                voters[i].CastVote(out vote, out power);
                if(vote == 0) {
                    wrong += power;
                } else {
                    right += power;
                }
                if(power > highestPower) {
                    highestPower = power;
                }
                // Power-weighted true competence is summed and then divided by numVoters, e.g.
                // gurus with competence 0.8 and power 3 and with 0.5 and power 2, among 5 voters,
                // give (2.4 + 1.0) / 5 = 0.68.
                avgCompetence += voters[i].GetTrueCompetence()*power;
            }
        }
        avgCompetence = avgCompetence / numVoters;
        
        yield return new WaitForSeconds(3/StatsManager.instance.speed);

        // Uses the same moving-flag poll as NextVote, so the camera only shifts once every voter
        // has stopped.
        bool doneVoting  = false;
        while(!doneVoting) {
            doneVoting = true;
            for(int i = 0; i < numVoters; i++) {
                if(voters[i].moving) {
                    doneVoting = false;
                }
            }
            yield return new WaitForSeconds(1/StatsManager.instance.speed);
        }

        if(StatsManager.instance.analysis) {
            progressText.enabled = true;
            progress = false;
            while(!progress){
                yield return new WaitForSeconds(0.1f);
            }
        }
        progressText.enabled = false;

        // Shifts the camera 18 units along z; NextRun and NextVote put it back at cameraStart.
        camera.transform.position += new Vector3(0, 0, 18);
        yield return new WaitForSeconds(2/StatsManager.instance.speed);

        // The right tally goes under whichever option is correct, e.g. correctOption 1 puts it on
        // B.
        if(correctOption == 0) {
            optionA.text = right.ToString();
            optionB.text = wrong.ToString();
        } else {
            optionA.text = wrong.ToString();
            optionB.text = right.ToString();
        }
        // Per-voter reactions play only at speed 2 or below; on a tie neither branch runs, so no
        // voter reacts here.
        if(StatsManager.instance.speed <= 2) {
            for(int i = 0; i < numVoters; i++) {
                if(right > wrong) {
                    if(voters[i].vote == 1) {
                        voters[i].Win();
                    } else {
                        voters[i].Lose();
                    }
                } else if (wrong > right) {
                    if(voters[i].vote == 1) {
                        voters[i].Lose();
                    } else {
                        voters[i].Win();
                    }
                }
            }
        }
        
        yield return new WaitForSeconds(3/StatsManager.instance.speed);
        if(correctOption == 0) {
            optionA.text = "Right";
            optionA.color = Color.green;
            optionB.text = "Wrong";
            optionB.color = Color.red;
        } else {
            optionA.text = "Wrong";
            optionA.color = Color.red;
            optionB.text = "Right";
            optionB.color = Color.green;
        }

        // A coin flip breaks a tie by adding one to either side, so the round always counts as a
        // correct or incorrect decision; this happens after the labels were set, so the displayed
        // counts still show the tie.
        if(right == wrong) {
            if(UnityEngine.Random.Range(0,2)==0) {
                wrong++;
            } else {
                right++;
            }
        }

        // Perceived competence is updated only when roundType is exactly 1, and only after the
        // round's outcome is known.
        if(StatsManager.instance.roundType == 1) {
            foreach(VoterHandler voter in voters) {
                voter.UpdatePercievedComp();
            }
        }

        // Every voter, not only those on the winning side, then reacts to the group outcome.
        if(right > wrong) {
            StatsManager.instance.correct++;
            foreach(VoterHandler voter in voters) {
                if(StatsManager.instance.speed <= 2) {
                    voter.Win();
                }
            }
        } else {
            StatsManager.instance.incorrect++;
            foreach(VoterHandler voter in voters) {
                if(StatsManager.instance.speed <= 2) {
                    voter.Lose();
                }
            }
        }

        yield return new WaitForSeconds(3/StatsManager.instance.speed);

        if(StatsManager.instance.analysis) {
            progressText.enabled = true;
            progress = false;
            while(!progress){
                yield return new WaitForSeconds(0.1f);
            }
        }
        progressText.enabled = false;

        // Per-round figures are added to running totals kept on StatsManager.
        StatsManager.instance.numGurusTotal += numGurus;
        StatsManager.instance.avgCompetenceTotal += avgCompetence;
        StatsManager.instance.highestPowerTotal += highestPower;

        if(oneShot) {
            NextRun();
        } else {
            StartCoroutine(NextVote());
        }
    }

    /// <summary>
    /// Moves the panel to x 330 and starts the per-frame refresh in Update; HideAgentStats moves it
    /// far to the right, to x 3300.
    /// </summary>
    public void DisplayAgentStats(VoterHandler agent) {
        agentStatsScreen.GetComponent<RectTransform>().anchoredPosition = new Vector2(330,0);
        displayedAgent = agent;
        displaying = true;
    }

    public void HideAgentStats() {
        agentStatsScreen.GetComponent<RectTransform>().anchoredPosition = new Vector2(3300,0);
        displaying = false;
    }

    void Update() {
        // GetKey is true on every frame the key is held, not just on the press.
        if(Input.GetKey("space")) {
            progress = true;
        }
        if(displaying) {
            voterIDText.text = "VoterID: " + displayedAgent.voterID;
            if(displayedAgent.IsGuru()) {
                typeText.text = "Type: Guru";
            } else {
                typeText.text = "Type: Delegator";   
            }
            // Rounded to two decimals: 0.4567 becomes 45.67, rounds to 46, then 0.46.
            competenceText.text = "Competence: " + Mathf.Round((float)displayedAgent.GetTrueCompetence()*100)/100d;
            perceivedText.text = "Perceived Comp: " + Mathf.Round((float)displayedAgent.percievedCompetence*100)/100d;
            powerText.text = "Power: " + displayedAgent.GetPower();
            correctText.text = "Correct Votes: " + displayedAgent.correctVotes;
            incorrectText.text = "Incorrect Votes: " + displayedAgent.incorrectVotes;
            delegateText.text = "Delegate ID: " + displayedAgent.GetDelegateID();
            guruText.text = "Guru ID: " + displayedAgent.GetGuruID();
            delegatorsText.text = displayedAgent.ListDelegators();
            directText.text = displayedAgent.ListDirectDelegators();
        }
    }
}
