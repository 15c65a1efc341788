/*
 * Simulates one voter in a liquid-democracy round and animates it in the scene. SetupVoter sets
 * competence, perceived competence, delegation chance and head colour, and SetupNetwork fills the
 * voter's local network from neighbouring IDs. GuruOrDelegator then either leaves the voter to
 * vote alone or picks a delegate through GiveDelegation. RecieveDelegation climbs the chain from
 * there, so every voter above adds the delegator and its delegators and becomes their guru in
 * turn. CastVote on a guru draws the vote and copies it to each delegator through GuruVote, and
 * FixedUpdate plays the resulting walk stage by stage. For voters whose vote was 0, ReviewVote and
 * ReviewDelegation may drop and re-pick delegations, and LoseDelegation undoes the chain
 * bookkeeping.
 */
using System.Collections.Generic;
using UnityEngine;

public class VoterHandler : MonoBehaviour
{
    public int voterID;

    /// <summary>
    /// True chance of a correct vote, starting at 0.5; SetupVoter raises it and caps it at 0.95,
    /// and CastVote rolls against it.
    /// </summary>
    private double competence = 0.5;
    /// <summary>
    /// The value other voters compare against when choosing a delegate; it is learned through
    /// UpdatePercievedComp unless the round type uses true competence.
    /// </summary>
    public double percievedCompetence = 0.5;
    /// <summary>
    /// Percentage compared against a 1–100 roll in GuruOrDelegator; rolls at or below it make the
    /// voter try to delegate.
    /// </summary>
    private float delegationChance = 95.0f;
    private bool delegates;
    private VoterHandler delegatesTo;
    /// <summary>
    /// Voters this one may delegate to, keyed by ID; SetGuru adds each guru it is given, so the
    /// network can grow beyond the initial window.
    /// </summary>
    private Dictionary<int, VoterHandler> localNetwork = new Dictionary<int, VoterHandler>();
    /// <summary>
    /// Every voter whose vote flows to this one, directly or through a chain; its size sets voting
    /// power and body height.
    /// </summary>
    private Dictionary<int, VoterHandler> delegators = new Dictionary<int, VoterHandler>();
    /// <summary>
    /// Only voters that delegated straight to this one; the review cascade walks these.
    /// </summary>
    private Dictionary<int, VoterHandler> directDelegators = new Dictionary<int, VoterHandler>();

    /// <summary>
    /// Top of this voter's chain, or this voter itself when voting alone.
    /// </summary>
    private VoterHandler guru;
    /// <summary>
    /// Guru held before the last RemoveDelegation; GuruOrDelegator skips candidates under that
    /// guru.
    /// </summary>
    private VoterHandler prevGuru;
    private DelegationHandler delegationLine;

    /// <summary>
    /// 1 when CastVote's roll fell within competence, otherwise 0; delegators copy their guru's
    /// value.
    /// </summary>
    public int vote;
    /// <summary>
    /// Cleared on each vote and set on the first review, so a voter reached by several review paths
    /// is handled once.
    /// </summary>
    private bool reviewed;

    public int correctVotes;
    public int incorrectVotes;

    /// <summary>
    /// Margin a candidate's perceived competence must exceed over this voter's own competence.
    /// </summary>
    private float alpha = 0.02f;
    private float preferentialAttachment;
    private float competenceImportance;

    // Voter movement setup
    public GameObject voter;
    public GameObject head;
    public GameObject body;
    public GameObject hat;
    private Color guruColour;
    private Animator voterAnim;
    private float speed;
    public bool moving;
    /// <summary>
    /// Walk stage: 0 entrance, 1 exit, 2 box, 3 rest; ReturnToStart resumes at 4 exit, 5 entrance,
    /// 6 start, 7 rest.
    /// </summary>
    private int movementCycle;
    private int correctOption;
    private Vector3 startPos;
    private Vector3 moveTo;
    /// <summary>
    /// Side A and B entrance/exit points, rebuilt by SetPaths before each walk.
    /// </summary>
    private Vector3 entA;
    private Vector3 exA;
    private Vector3 entB;
    private Vector3 exB;

    LiquidDemocracy env;

    void Start()
    {
        // A voter starts as its own guru, so guru.voterID comparisons in GuruOrDelegator work
        // before any delegation exists.
        guru = this;
        prevGuru = this;

        // Update guruColour
        guruColour = new Color(Random.Range(0, 100) / 100f, Random.Range(0, 100) / 100f, Random.Range(0, 100) / 100f, 1);
        // This random colour also tints the delegation lines of voters that take this one as guru
        // (see SetGuru).
        hat.GetComponent<Renderer>().material.color = guruColour;

        // Voter movement setup
        voterAnim = voter.GetComponent<Animator>();
        movementCycle = 0;

        correctVotes = 0;
        incorrectVotes = 0;

        startPos = transform.position;
    }

    void FixedUpdate()
    {
        // The animator receives the speed every step, even while the voter is standing still.
        voterAnim.SetFloat("Speed", speed);

        if (moving)
        {
            Vector3 go = moveTo;

            // Determine if voter is at a distance to move to or waiting
            switch (movementCycle)
            {
                // Walk to entrance
                case 0:
                    // A vote that differs from correctOption walks side A; an equal vote, or any
                    // other value, walks side B. For example, vote 1 with correctOption 1 falls to
                    // the last branch and goes to entB.
                    if (vote == 0 && correctOption == 1) 
                    {
                        go = entA;
                    }
                    else if (vote == 1 && correctOption == 0)
                    {
                        go = entA;
                    }
                    else if (vote == 0 && correctOption == 0)
                    {
                        go = entB;
                    }
                    else
                    {
                        go = entB;
                    }
                    break;
                // Walk to exit
                case 1:
                    if (vote == 0 && correctOption == 1)
                    {
                        go = exA;
                    }
                    else if (vote == 1 && correctOption == 0)
                    {
                        go = exA;
                    }
                    else if (vote == 0 && correctOption == 0)
                    {
                        go = exB;
                    }
                    else
                    {
                        go = exB;
                    }
                    break;
                // Walk to box
                case 2:
                    go = moveTo;
                    break;
                // Walk to exit
                case 4:
                    if (vote == 0 && correctOption == 1)
                    {
                        go = exA;
                    }
                    else if (vote == 1 && correctOption == 0)
                    {
                        go = exA;
                    }
                    else if (vote == 0 && correctOption == 0)
                    {
                        go = exB;
                    }
                    else
                    {
                        go = exB;
                    }
                    break;
                // Walk to entrance
                case 5:
                    if (vote == 0 && correctOption == 1)
                    {
                        go = entA;
                    }
                    else if (vote == 1 && correctOption == 0)
                    {
                        go = entA;
                    }
                    else if (vote == 0 && correctOption == 0)
                    {
                        go = entB;
                    }
                    else
                    {
                        go = entB;
                    }
                    break;
                // Walk to start
                case 6:
                    go = startPos;
                    break;
            }
            // MoveTowards never overshoots, so with a step of 0.12 × speed the voter lands on the
            // target and the check below can advance the stage.
            transform.position = Vector3.MoveTowards(transform.position, go, 0.12f * speed);

            if (transform.position == go)
            {
                movementCycle++;
            }
            // The body is recoloured on reaching an entrance, showing which side the voter took.
            if (transform.position == entA) 
            {
                body.GetComponent<Renderer>().material.color = new Color(0.3f, 1, 0.9f, 1);
            }
            else if (transform.position == entB)
            {
                body.GetComponent<Renderer>().material.color = new Color(1, 0.45f, 0.8f, 1);
            }
            // Stages 3 and 7 have no case in the switch; reaching them ends the walk and stops the
            // animation.
            if (movementCycle == 3 || movementCycle == 7)
            {
                moving = false;
                voterAnim.SetTrigger("Stop");
            }
            // Skipped when the target is within about 0.03 units, since a near-zero vector gives
            // LookRotation no direction; otherwise the turn eases in at 3 × deltaTime.
            if ((transform.position - go).sqrMagnitude >= 0.001f)
            {
                Quaternion rotate = Quaternion.LookRotation(transform.position - go);
                transform.rotation = Quaternion.Lerp(transform.rotation, rotate, (3f) * Time.deltaTime);
            }
        }
        else
        {
            // Keep all facing the front when reviewing is over
            Vector3 check = new Vector3(transform.position.x, transform.position.y, transform.position.z - 1);
            // The offset here is always (0, 0, 1), so the guard always passes and the voter turns
            // toward that direction.
            if ((transform.position - check).sqrMagnitude >= 0.001f)
            {
                Quaternion rotate = Quaternion.LookRotation(transform.position - check);
                transform.rotation = Quaternion.Lerp(transform.rotation, rotate, (3f) * Time.deltaTime);
            }
        }
    }

    // Function to set up initial voter agent values
    public void SetupVoter(int voterID, double addCompetence, float speed, float prefAttach, float compImp, float alphaValue, LiquidDemocracy env) {
        this.voterID = voterID;

        this.env = env;

        // addCompetence is in percentage points: 30 turns the base 0.5 into 0.8.
        competence += addCompetence / 100.0;

        // Ensure no voter is super intelligent
        if (competence > 0.95f)
        {
            competence = 0.95f;
        }

        // Round type 0 exposes true competence; other rounds start everyone at 0.5 and rely on
        // UpdatePercievedComp.
        if (StatsManager.instance.roundType == 0)
        {
            percievedCompetence = competence;
        }
        else
        {
            percievedCompetence = 0.5;
        }

        this.speed = speed;
        preferentialAttachment = prefAttach;
        competenceImportance = compImp;
        alpha = alphaValue;

        // The hat marks a voter who votes alone; GuruOrDelegator shows it.
        hat.SetActive(false);

        // Update colour
        double r = (percievedCompetence - 0.5) / 0.25 * 0.51f;
        if (r > 0.51f)
        {
            r = 0.51f;
        }
        head.GetComponent<Renderer>().material.color = new Color(0.863f, 0.824f, (float)(0.51f - r), 1);

        // SetGuru, GiveDelegation and RemoveDelegation all use this component, so SetupVoter must
        // run before any delegation.
        delegationLine = gameObject.AddComponent<DelegationHandler>();

        // Delegation social network
        if (!StatsManager.instance.setChance)
        {
            if (competence * 100 >= 51)
            {
                // Competence 0.51 gives log 1 = 0, so the chance is 95; 0.95 gives log 45 / log 45
                // = 1, so 95 − 90 = 5; 0.6 gives about 95 − 54.4 ≈ 40.6. Competence below 0.51
                // keeps the default 95.
                delegationChance = 95.0f - (float)System.Math.Log(competence * 100 - 50) / (float)System.Math.Log(45) * 90.0f;
            }
        }
        else
        {
            // With setChance on, every voter delegates on half of the rolls, whatever its
            // competence.
            delegationChance = 50.0f;
        }
    }

    // Function to set up all possible delegation routes using a uniform distribution
    public void SetupNetwork(int networkSize, VoterHandler[] voterNetwork) {
        int min;
        int max;
        // Builds a window of networkSize consecutive IDs around voterID; an even size puts the
        // extra slot on a random side. Size 4 for voter 10 gives 8–11 or 9–12.
        if (networkSize % 2 == 0)
        {
            if (Random.Range(0, 2) == 0)
            {
                min = voterID - networkSize / 2;
                max = voterID + (networkSize / 2 - 1);
            }
            else
            {
                min = voterID - (networkSize / 2 - 1);
                max = voterID + networkSize / 2;
            }

        }
        else
        {
            min = voterID - (networkSize - 1) / 2;
            max = voterID + (networkSize - 1) / 2;
        }

        // A window past either end is slid back inside: voter 1 with size 5 gives −1..3, which
        // becomes 0..4.
        if (min < 0)
        {
            max += Mathf.Abs(min);
            min = 0;
        }
        else if (max >= StatsManager.instance.numVoters)
        {
            min -= (max + 1 - StatsManager.instance.numVoters);
            max = StatsManager.instance.numVoters - 1;
        }

        for (int i = min; i <= max; i++)
        {
            // The array is indexed as if slot i holds voter i; the voter's own entry is skipped.
            if (voterNetwork[i].voterID != voterID)
            {
                localNetwork.Add(voterNetwork[i].voterID, voterNetwork[i]);
            }
        }
    }

    public void NewVote(int correctOption)
    {
        // Stored for the path choice in FixedUpdate and MoveToVote.
        this.correctOption = correctOption;
    }

    // Function to determine if a voter will delegate their vote
    public void GuruOrDelegator(VoterHandler[] voterNetwork)
    {
        // With delegationChance 40.6, rolls 1–40 lead to delegation and 41–100 to voting alone.
        int roll = Random.Range(1, 101);
        int result;
        if (roll <= delegationChance)
        {
            result = 0;
        }
        else
        {
            result = 1;
        }

        if (result == 0)
        {
            // Delegates
            delegates = true;

            int considered = 0;
            // Stops at the first voter not clearly better, or at the end of the array; this
            // voter's own entry stops it when its perceived value is no higher than its
            // competence.
            while (considered < voterNetwork.Length && voterNetwork[considered].percievedCompetence >= competence + alpha)
            {
                considered++;
            }
            if (percievedCompetence > competence + alpha)
            {
                considered--;
            }

            int possible = 0;
            int reset = 0;
            // A candidate must sit in the qualifying run, be in the local network, have a guru
            // other than prevGuru, and not already delegate to this voter, since that would close
            // a loop. A first pass counts the candidates so the second pass can fill an array of
            // exact size.
            for (int i = 0; i < considered; i++)
            {
                if (localNetwork.ContainsKey(voterNetwork[i].voterID))
                {
                    if (voterNetwork[i].guru.voterID != prevGuru.voterID)
                    {
                        if (!delegators.ContainsKey(voterNetwork[i].voterID))
                        {
                            possible++;
                        }
                    }
                }
            }

            // delegates was already set true; forcing result to 1 below clears it and shows the
            // hat.
            if (possible == 0)
            {
                // Can only vote on their own
                result = 1;
            }
            else
            {
                // They have more competent delegates they can choose from
                VoterHandler[] possibleAccDelegations = new VoterHandler[possible];
                for (int i = 0; i < considered; i++)
                {
                    if (localNetwork.ContainsKey(voterNetwork[i].voterID))
                    {
                        if (voterNetwork[i].guru.voterID != prevGuru.voterID)
                        {
                            if (!delegators.ContainsKey(voterNetwork[i].voterID))
                            {
                                possibleAccDelegations[reset] = voterNetwork[i];
                                reset++;

                                if (reset >= possible)
                                {
                                    break;
                                }
                            }
                        }
                    }
                }

                hat.SetActive(false);
                GiveDelegation(possible, possibleAccDelegations);
            }
        }

        if (result == 1)
        {
            // Votes alone
            delegates = false;
            hat.SetActive(true);
        }
    }

    // Function to assign a nonexplorative delegation (eventual reapportation (EVOLV) and explorative (EXPLORE) are in StatsManager)
    public void GiveDelegation(int numAccDel, VoterHandler[] accDelegations)
    {
        // Weights are running totals of preferential attachment plus competence gap. With
        // exponents 1 and own competence 0.5: A has 2 delegators and perceived 0.75, giving 3 + 26
        // = 29; B has none and perceived 0.625, giving 1 + (int)13.5 = 14. The weights are [29,
        // 43], so draws 0–29 pick A and 30–42 pick B.
        int numWeights = 0;
        int[] weights = new int[numAccDel];
        for (int i = 0; i < numAccDel; i++) {	
            int attachment = (int)Mathf.Pow(1 + accDelegations[i].delegators.Count, preferentialAttachment);
            int importance = (int)Mathf.Pow(1 + 100 * ((float)accDelegations[i].percievedCompetence - (float)competence), competenceImportance);
            int combine = attachment + importance;
            weights[i] = numWeights + combine;
            numWeights += combine;	
        }

        int count = 0;
        // The int overload returns a value from 0 up to numWeights - 1. With "<=", a draw equal to
        // a total falls to the earlier candidate.
        int result = Random.Range(0, numWeights);
        foreach (int w in weights) {
            if (result <= w) {
                break;
            }
            count++;
        }

        // The line is drawn before notifying the delegate; RecieveDelegation then spreads the new
        // delegator up the chain.
        delegatesTo = accDelegations[count];
        delegationLine.SetDelegation(this, delegatesTo);
        accDelegations[count].RecieveDelegation(this, true);
    }

    // Function to remove delegation (for explorative moves)
    public void RemoveDelegation()
    {
        // prevGuru must be captured before guru resets to this, so the next GuruOrDelegator avoids
        // the chain just left; delegatesTo is cleared only after it has been told.
        delegates = false;
        delegationLine.StopDelegation();
        prevGuru = guru;
        guru = this;
        delegatesTo.LoseDelegation(this, true);
        delegatesTo = null;
    }

    /// <summary>
    /// direct is true only for the first recipient; the climb passes false, so only one voter
    /// records the delegator as direct.
    /// </summary>
    public void RecieveDelegation(VoterHandler delegator, bool direct)
    {
        // Let eventual delegates know they are part of the delegation path
        if (!directDelegators.ContainsKey(delegator.voterID) && direct)
        {
            directDelegators.Add(delegator.voterID, delegator);
        }
        
        // Add new eventual delegations
        if (!delegators.ContainsKey(delegator.voterID))
        {
            delegators.Add(delegator.voterID, delegator);
            delegator.SetGuru(this);
            body.transform.localScale += new Vector3(0.0f, 0.2f, 0.0f);
            transform.position += new Vector3(0.0f, 0.2f, 0.0f);
            body.transform.position += new Vector3(0.0f, -0.1f, 0.0f);
        }

        // The delegator's own delegators come along, so a whole sub-chain transfers in one call.
        foreach (VoterHandler v in delegator.delegators.Values)
        {
            if (!delegators.ContainsKey(v.voterID))
            {
                delegators.Add(v.voterID, v);
                v.SetGuru(this);
                body.transform.localScale += new Vector3(0.0f, 0.2f, 0.0f);
                transform.position += new Vector3(0.0f, 0.2f, 0.0f);
                body.transform.position += new Vector3(0.0f, -0.1f, 0.0f);
            }
        }

        // Pass the information along
        if (delegates)
        {
            // The original delegator is passed upward, not this voter, so each higher voter merges
            // that same subtree.
            delegatesTo.RecieveDelegation(delegator, false);
        }
    }

    public void LoseDelegation(VoterHandler delegator, bool direct)
    {
        // Tell delegates they are no longer part of the delegation path
        if (direct)
        {
            // The delegator is removed and the figure shrinks once for it. Its sub-chain members
            // found here are removed too, and their guru becomes the delegator, now top of the
            // detached chain, with this voter as prevGuru.
            directDelegators.Remove(delegator.voterID);
        }

        // Remove previous eventual delegations
        delegators.Remove(delegator.voterID);
        body.transform.localScale -= new Vector3(0.0f, 0.2f, 0.0f);
        transform.position -= new Vector3(0.0f, 0.2f, 0.0f);
        body.transform.position -= new Vector3(0.0f, -0.1f, 0.0f);

        foreach (VoterHandler v in delegator.delegators.Values)
        {
            if (delegators.ContainsKey(v.voterID))
            {
                delegators.Remove(v.voterID);
                v.SetGuru(delegator);
                v.prevGuru = this;
                body.transform.localScale -= new Vector3(0.0f, 0.2f, 0.0f);
                transform.position -= new Vector3(0.0f, 0.2f, 0.0f);
                body.transform.position -= new Vector3(0.0f, -0.1f, 0.0f);
            }
        }

        // Pass the information along
        if (delegates)
        {
            delegatesTo.LoseDelegation(delegator, false);
        }
    }

    // Function for a guru to cast a vote
    public void CastVote(out int vote, out int power)
    {
        // Correct when the 1–100 roll is at most competence × 100, so 0.8 gives correct on rolls
        // 1–80.
        int roll = Random.Range(1, 101);
        if (competence * 100 >= roll)
        {
            vote = 1;
            correctVotes++;
        }
        else
        {
            vote = 0;
            incorrectVotes++;
        }
        this.vote = vote;
        reviewed = false;
        // Power counts the guru plus every voter in its chain.
        power = 1 + delegators.Values.Count;

        // Paths are rebuilt first because they use the current height, which changes as delegators
        // come and go.
        SetPaths();
        MoveToVote();

        // Share results with delegators
        foreach (VoterHandler v in delegators.Values)
        {
            v.GuruVote(vote);
        }
    }

    public void GuruVote(int vote)
    {
        // A delegator copies its guru's vote, walks the same side, and resets reviewed so the
        // review cascade can reach it.
        SetPaths();
        this.vote = vote;
        reviewed = false;
        MoveToVote();
    }

    public bool IsGuru()
    {
        // A voter counts as a guru whenever it is not delegating, including one whose delegation
        // attempt found no candidate.
        return !delegates;
    }

    public double GetTrueCompetence()
    {
        return competence;
    }

    // Function for getting the voting power of a guru (0 for a delegator)
    public int GetPower()
    {
        if (delegates == false)
        {
            return 1 + delegators.Values.Count;
        }
        else
        {
            return 0;
        }
    }

    // Function for retrieving ID of voter it is delegating to
    public int GetDelegateID()
    {
        if (delegates)
        {
            return delegatesTo.voterID;
        }
        else
        {
            return voterID;
        }
    }

    // Function for retrieving ID of guru
    public int GetGuruID()
    {
        if (delegates)
        {
            return guru.voterID;
        }
        else
        {
            return voterID;
        }
    }

    public string ListDelegators()
    {
        if (delegators.Count > 0)
        {
            string str = "";
            foreach (int id in delegators.Keys)
            {
                str += (id + ", ");
            }
            // Drops the trailing ", ".
            return str.Substring(0, str.Length-2);
        }
        else
        {
            return "None";
        }
    }

    public string ListDirectDelegators()
    {
        if (directDelegators.Count > 0)
        {
            string str = "";
            foreach (int id in directDelegators.Keys)
            {
                str += (id + ", ");
            }
            return str.Substring(0, str.Length-2);
        }
        else
        {
            return "None";
        }
    }

    private void SetPaths()
    {
        // A: Incorrect option path
        // B: Correct option path

        // Entrance/exit 
        entA = new Vector3(-17, this.transform.position.y, 10);
        // Points keep the voter's current y, so walks stay level at the voter's height.
        exA = new Vector3(-17, this.transform.position.y, 24);
        entB = new Vector3(17, this.transform.position.y, 10);
        exB = new Vector3(17, this.transform.position.y, 24);
    }

    private void MoveToVote()
    {
        startPos = transform.position;
        movementCycle = 0;

        // Random.Range's int form excludes the maximum: z falls in 26–47, and x in −29 to −6 on
        // side A or 4 to 27 on side B.
        int z = Random.Range(26, 48);

        int x;
        // Is voter at incorrect option path
        if (vote == 0 && correctOption == 1)
        {
            x = Random.Range(-29, -5);
        }
        else if (vote == 1 && correctOption == 0)
        {
            x = Random.Range(-29, -5);
        }
        // Is voter at correct option path
        else if (vote == 0 && correctOption == 0)
        {
            x = Random.Range(4, 28);
        }
        else
        {
            x = Random.Range(4, 28);
        }

        moveTo = new Vector3(x, this.transform.position.y, z);
        moving = true;
        voterAnim.SetTrigger("Move");
    }

    public void Win()
    {
        voterAnim.SetTrigger("Win");
    }

    public void Lose()
    {
        voterAnim.SetTrigger("Lose");
    }

    // Function to adjust percieved competence
    public void UpdatePercievedComp()
    {
        // Three correct and one incorrect vote give 0.75; results under 0.5 are raised to 0.5.
        // That value colours the head with blue at 0.
        percievedCompetence = (double)correctVotes / (double)(correctVotes + incorrectVotes);
        if (percievedCompetence < 0.5)
        {
            percievedCompetence = 0.5;
        }

        // Update colour
        double r = (percievedCompetence - 0.5) / 0.25 * 0.51f;
        if (r > 0.51f)
        {
            r = 0.51f;
        }
        head.GetComponent<Renderer>().material.color = new Color(0.863f, 0.824f, (float)(0.51f - r), 1);
    }

    // Function for adding voters to recorded network where information is shared
    public void SetGuru(VoterHandler guru)
    {
        // Recording the guru in the local network lets this voter delegate straight to it later,
        // even outside the initial window.
        this.guru = guru;
        delegationLine.setColour(guru.guruColour);
        if (!localNetwork.ContainsKey(guru.voterID))
        {
            localNetwork.Add(guru.voterID, guru);
        }
    }

    public void ReturnToStart()
    {
        // Resumes at stage 4, so the voter retraces exit, entrance and start, then rests at 7.
        movementCycle = 4;
        moving = true;
        voterAnim.SetTrigger("Move");
    }

    public void ReviewVote(VoterHandler[] votersByComp)
    {
        if (!reviewed)
        {
            reviewed = true;
            
            if (vote == 0)
            {
                // Direct delegators are copied first because their reviews can call LoseDelegation
                // on this voter, which edits the dictionary during iteration. This voter then
                // decides again for itself.
                VoterHandler[] dels = new VoterHandler[directDelegators.Count];
                directDelegators.Values.CopyTo(dels, 0);
                foreach (VoterHandler v in dels)
                {
                    v.ReviewDelegation(votersByComp);
                }

                GuruOrDelegator(votersByComp);
            }
        }
    }

    // Function to determine if delegation chain should be reviewed
    public void ReviewDelegation(VoterHandler[] votersByComp)
    {
        if (!reviewed)
        {
            reviewed = true;

            if (vote == 0)
            {
                // The chance of leaving falls as the guru's lead grows: guru 0.7 against own 0.6
                // gives 40, so rolls 1–40 leave. A guru below the voter's own competence always
                // causes a leave, and a lead of 0.5 or more never does.
                double chance = (50.0 - 100.0 * (guru.percievedCompetence - competence));
                if (guru.percievedCompetence < competence)
                {
                    chance = 100.0;
                }
                int roll = Random.Range(1, 101);

                if (chance >= roll)
                {
                    RemoveDelegation();
                    GuruOrDelegator(votersByComp);
                } 
                else if (directDelegators.Count > 0)
                {
                    VoterHandler[] dels = new VoterHandler[directDelegators.Count];
                    directDelegators.Values.CopyTo(dels, 0);
                    foreach (VoterHandler v in dels)
                    {
                        v.ReviewDelegation(votersByComp);
                    }
                } 
            }
        }
    }

    // Function to check player clicking on a voter
    void OnMouseDown()
    {
        // Unity calls this when the voter's collider is clicked; env is set in SetupVoter.
        env.DisplayAgentStats(this);
    }

    // Function to get rid of unneeded voter network
    public void Remove()
    {
        if (delegates)
        {
            delegationLine.Remove();
        }
        Destroy(this.gameObject);
        Destroy(this);
    }
}
