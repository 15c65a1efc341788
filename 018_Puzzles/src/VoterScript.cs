/*
 * Runs the same agent decisions without any rendering or movement. SetupVoter and SetupNetwork set
 * competence, delegation chance and the local network. GuruOrDelegator and GiveDelegation choose
 * between voting alone and delegating, and RecieveDelegation and LoseDelegation keep every voter's
 * set of eventual delegators and its guru up to date along the chain. CastVote on a guru draws the
 * vote and copies it to each delegator. The review methods then let voters whose vote was 0 leave
 * their delegations and choose again.
 */
using System.Collections.Generic;
using UnityEngine;

// VOTER AGENT SCRIPT
public class VoterScript : MonoBehaviour
{
    // Runtime variables

    public int voterID;

    // Percieved competence is determined to make the possible wrong delegation versions eventually become corrected (Chu et al.)
    private double competence = 0.50;
    /// <summary>
    /// Compared by other voters when choosing a delegate; true competence only in round type 0,
    /// otherwise learned from the vote record.
    /// </summary>
    public double percievedCompetence = 0.50;
    // Chance to delegate instead of vote (using function in eq. 1)
    private float delegationChance = 95.0f;

    private bool delegates = false;
    /// <summary>
    /// Voter this one delegated to; used to climb the chain when delegations are gained or lost.
    /// </summary>
    private VoterScript delegatesTo;
    // A record of other voters, the current voter can see/delegate to
    private Dictionary<int, VoterScript> localNetwork = new Dictionary<int, VoterScript>();

    // Dynamic delgations
    private VoterScript guru;
    /// <summary>
    /// Guru before the last RemoveDelegation; candidates still under it are skipped.
    /// </summary>
    private VoterScript prevGuru;
    // { voterID, voterscript }
    private Dictionary<int, VoterScript> delegators = new Dictionary<int, VoterScript>();
    /// <summary>
    /// Voters that delegated straight to this one, walked during review.
    /// </summary>
    private Dictionary<int, VoterScript> directDelegators = new Dictionary<int, VoterScript>();

    /// <summary>
    /// Vote is 1 when CastVote's roll fell within competence and 0 otherwise; the counts feed
    /// UpdatePercievedComp.
    /// </summary>
    int vote;
    int correctVotes = 0;
    int incorrectVotes = 0;
    private bool reviewed;

    // Delegation bias
    private float alpha = 0.02f;
    private float preferentialAttachment;
    private float competenceImportance;

    void Start()
    {
        // Starting as its own guru lets guru comparisons work before any delegation.
        guru = this;
        prevGuru = this;

        correctVotes = 0;
        incorrectVotes = 0;
    }

    // Function to set up initial voter agent values
    public void SetupVoter(int voterID, double addCompetence, float speed, float prefAttach, float compImp, float alphaValue) {
        this.voterID = voterID;
        
        // Percentage points are added to the 0.5 base and capped at 0.95.
        competence += addCompetence / 100.0;

        // Ensure no voter is super intelligent
        if (competence > 0.95f)
        {
            competence = 0.95f;
        }

        if (StatsManager.instance.roundType == 0)
        {
            percievedCompetence = competence;
        }
        else
        {
            percievedCompetence = 0.5;
        }

        preferentialAttachment = prefAttach;
        competenceImportance = compImp;
        alpha = alphaValue;

        // Delegation social network
        if (!StatsManager.instance.setChance)
        {
            if (competence * 100 >= 51)
            {
                // Falls from 95 at competence 0.51 to 5 at 0.95; lower competence keeps 95, and
                // setChance forces 50.
                delegationChance = 95.0f - (float)System.Math.Log(competence * 100 - 50) / (float)System.Math.Log(45) * 90.0f;
            }
        }
        else
        {
            delegationChance = 50.0f;
        }
    }

    // Function to set up all possible delegation routes using a uniform distribution
    public void SetupNetwork(int networkSize, VoterScript[] voterNetwork) {
        int min;
        int max;
        // Picks a window of networkSize consecutive IDs around voterID, with the extra slot on a
        // random side for even sizes. The window is then slid back inside 0..numVoters − 1 if it
        // crosses an end.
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
            if (voterNetwork[i].voterID != voterID)
            {
                localNetwork.Add(voterNetwork[i].voterID, voterNetwork[i]);
            }
        }
    }

    // Function to determine if a voter will delegate their vote
    public void GuruOrDelegator(VoterScript[] voterNetwork)
    {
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
            // Counts the leading run of entries whose perceived competence clears competence +
            // alpha; only that run is searched.
            while (considered < voterNetwork.Length && voterNetwork[considered].percievedCompetence >= competence + alpha)
            {
                considered++;
            }

            int possible = 0;
            int reset = 0;
            // Candidates must be in the local network, not under prevGuru and not among this
            // voter's own delegators; the count sizes the array filled below.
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

            if (possible == 0)
            {
                // Can only vote on their own
                result = 1;
            }
            else
            {
                // They have more competent delegates they can choose from
                VoterScript[] possibleAccDelegations = new VoterScript[possible];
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

                GiveDelegation(possible, possibleAccDelegations);
            }
        }

        if (result == 1)
        {
            // Votes alone
            delegates = false;
        }
    }

    // Function to assign a nonexplorative delegation (eventual reapportation (EVOLV) and explorative (EXPLORE) are in StatsManager)
    public void GiveDelegation(int numAccDel, VoterScript[] accDelegations)
    {
        int numWeights = 0;
        int[] weights = new int[numAccDel];
        // Weights are running totals of (1 + delegator count)^prefAttach plus (1 + 100 × lead over
        // competence + alpha)^compImp, each truncated to int. A draw in 0..total − 1 picks the
        // first candidate whose running total is at least the draw.
        for (int i = 0; i < numAccDel; i++) {	
            int attachment = (int)Mathf.Pow(1 + accDelegations[i].delegators.Count, preferentialAttachment);
            int importance = (int)Mathf.Pow(1 + 100 * ((float)accDelegations[i].percievedCompetence - ((float)competence + alpha)), competenceImportance);
            int combine = attachment + importance;
            weights[i] = numWeights + combine;
            numWeights += combine;	
        }

        int count = 0;
        int result = Random.Range(0, numWeights);
        foreach (int w in weights) {
            if (result <= w) {
                break;
            }
            count++;
        }

        delegatesTo = accDelegations[count];
        accDelegations[count].RecieveDelegation(this, true);
    }

    // Function to remove delegation (for explorative moves)
    public void RemoveDelegation()
    {
        delegates = false;
        // prevGuru is saved before guru resets, and the old delegate is told before the link is
        // cleared.
        prevGuru = guru;
        guru = this;
        delegatesTo.LoseDelegation(this, true);
        delegatesTo = null;
    }

    public void RecieveDelegation(VoterScript delegator, bool direct)
    {
        // Let eventual delegates know they are part of the delegation path
        if (!directDelegators.ContainsKey(delegator.voterID) & direct)
        {
            directDelegators.Add(delegator.voterID, delegator);
        }
        
        // Add new eventual delegations
        if (!delegators.ContainsKey(delegator.voterID))
        {
            delegators.Add(delegator.voterID, delegator);
            // Each voter higher up calls SetGuru again, so the delegator ends with the chain's top
            // as guru.
            delegator.SetGuru(this);
        }

        // The delegator's own delegators move too, so the whole sub-chain is counted here.
        foreach (VoterScript v in delegator.delegators.Values)
        {
            if (!delegators.ContainsKey(v.voterID))
            {
                delegators.Add(v.voterID, v);
                v.SetGuru(this);
            }
        }

        // Pass the information along
        if (delegates)
        {
            delegatesTo.RecieveDelegation(delegator, false);
        }
    }

    public void LoseDelegation(VoterScript delegator, bool direct)
    {
        // Tell delegates they are no longer part of the delegation path
        if (direct)
        {
            directDelegators.Remove(delegator.voterID);
        }

        // Remove previous eventual delegations
        delegators.Remove(delegator.voterID);

        // Sub-chain members now take the departing delegator as guru and this voter as prevGuru.
        foreach (VoterScript v in delegator.delegators.Values)
        {
            if (delegators.ContainsKey(v.voterID))
            {
                delegators.Remove(v.voterID);
                v.SetGuru(delegator);
                v.prevGuru = this;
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
        int roll = Random.Range(1, 101);
        // Competence 0.8 gives a correct vote on rolls 1–80.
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
        // One vote of its own plus every voter in its chain.
        power = 1 + delegators.Values.Count;

        // Share results with delegators
        foreach (VoterScript v in delegators.Values)
        {
            v.GuruVote(vote);
        }
    }

    public void GuruVote(int vote)
    {
        // Delegators take the guru's vote and clear reviewed so the review can reach them.
        this.vote = vote;
        reviewed = false;
    }

    public bool IsGuru()
    {
        return !delegates;
    }

    public double GetTrueCompetence()
    {
        return competence;
    }

    // Function to adjust percieved competence
    public void UpdatePercievedComp()
    {
        // Share of correct votes, raised to 0.5 when lower.
        percievedCompetence = (double)correctVotes / (double)(correctVotes + incorrectVotes);
        if (percievedCompetence < 0.5)
        {
            percievedCompetence = 0.5;
        }
    }

    // Function for adding voters to recorded network where information is shared
    public void SetGuru(VoterScript guru)
    {
        this.guru = guru;
        // Adds the guru to the local network so it can be chosen directly later.
        if (!localNetwork.ContainsKey(guru.voterID))
        {
            localNetwork.Add(guru.voterID, guru);
        }
    }

    // Function to determine if delegation chain should be reviewed
    public void ReviewVote(VoterScript[] votersByComp)
    {
        if (!reviewed)
        {
            reviewed = true;
            
            if (vote == 0)
            {
                // Direct delegators are copied because their reviews can remove entries from this
                // dictionary; the guru then decides again.
                VoterScript[] dels = new VoterScript[directDelegators.Count];
                directDelegators.Values.CopyTo(dels, 0);
                foreach (VoterScript v in dels)
                {
                    v.ReviewDelegation(votersByComp);
                }

                GuruOrDelegator(votersByComp);
            }
        }
    }

    public void ReviewDelegation(VoterScript[] votersByComp)
    {
        if (!reviewed)
        {
            reviewed = true;

            if (vote == 0)
            {
                // Guru 0.7 against own 0.6 gives 40, so rolls 1–40 leave the delegation; a guru
                // below the voter's own competence gives more than 50.
                double chance = (50.0 - 100.0 * (guru.percievedCompetence - competence));
                int roll = Random.Range(1, 101);

                if (chance >= roll)
                {
                    RemoveDelegation();
                    GuruOrDelegator(votersByComp);
                } 
                else if (directDelegators.Count > 0)
                {
                    VoterScript[] dels = new VoterScript[directDelegators.Count];
                    directDelegators.Values.CopyTo(dels, 0);
                    foreach (VoterScript v in dels)
                    {
                        v.ReviewDelegation(votersByComp);
                    }
                } 
            }
        }
    }

    // Function to get rid of unneeded voter network
    public void Remove()
    {
        Destroy(this.gameObject);
        Destroy(this);
    }
}
