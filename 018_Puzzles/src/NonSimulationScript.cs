/*
 * Runs the same voting simulation without visuals or timed pauses and logs one CSV row per round.
 * Spawn, Delegations and Votes chain as coroutines that yield only a frame per row or per voter.
 * Votes then calls NextRun to respawn everyone or NextVote to let gurus review before voting
 * again. The StreamWriter opened in Start stays open across rounds and is closed only by
 * EndSimulation, which appends averages from the StatsManager totals and loads the stats scene.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using System;
using System.IO;
using System.Globalization;
using MathNet.Numerics.Distributions;

public class NonSimulationScript : MonoBehaviour {
    private int numRuns;
    private int run;
    private bool oneShot;
    
    private int numVoters;
    public VoterScript voterPrefab;
    private VoterScript[] voters;

    /// <summary>
    /// Opened in Start and closed in EndSimulation; it writes to TestData/runData.csv relative to
    /// the working directory.
    /// </summary>
    private StreamWriter csvWriter;


    void Start()
    {          
        // The folder is created only when missing, and the StreamWriter overwrites any earlier
        // runData.csv.
        string directoryPath = "TestData";
        if (!Directory.Exists(directoryPath)) {
            Directory.CreateDirectory(directoryPath);
        }

        csvWriter = new StreamWriter("TestData/runData.csv");
        csvWriter.WriteLine("Run,Correct Votes,Incorrect Votes,#Gurus,Highest Power,Avg Vote Comp"); 

        numVoters = StatsManager.instance.numVoters;

        numRuns = StatsManager.instance.numRounds;

        if(StatsManager.instance.roundType == 0) {
            oneShot = true;
        } else {
            oneShot = false;
        }
        voters = new VoterScript[numVoters];

        StartCoroutine(Spawn());
    }

    /// <summary>
    /// One-shot mode: all voters are removed and a fresh community is spawned, until numRuns rounds
    /// end the simulation.
    /// </summary>
    void NextRun() {
        run++;
        StatsManager.instance.round = run;
        if(run < numRuns) {
            foreach(VoterScript v in voters) {
                v.Remove();
            }
            voters = new VoterScript[numVoters];
            StartCoroutine(Spawn());
        } else {
            EndSimulation();
        }
    }


    /// <summary>
    /// Repeated mode: gurus review against a list ranked by perceived competence, highest first,
    /// then Votes runs again on the same voters with no further setup.
    /// </summary>
    void NextVote()
    {
        run++;
        StatsManager.instance.round = run;
        if(run < numRuns) {
            VoterScript[] votersByComp = new VoterScript[numVoters];
            Array.Copy(voters, votersByComp, numVoters);
            Array.Sort(votersByComp, delegate(VoterScript x, VoterScript y) {         
                return (x.percievedCompetence.CompareTo(y.percievedCompetence));
            });
            Array.Reverse(votersByComp);

            foreach(VoterScript voter in voters) {
                if(voter.IsGuru()) {
                    voter.ReviewVote(votersByComp);
                }
            }
            StartCoroutine(Votes());
        } else {
            EndSimulation();
        }
    }

    /// <summary>
    /// Uses the same grid and competence sampling as the visual version, but spreads instantiation
    /// one row per frame instead of using timed waits; e.g. 45 voters give rows of 10, so five
    /// frames.
    /// </summary>
    IEnumerator Spawn()
    {
        int voterID = 0;
        Gamma gammaDistribution = new Gamma(1, 1/StatsManager.instance.compGain);

        int rowSize;
        if(numVoters < 30) {
            rowSize = 5;
        } else if(numVoters < 60) {
            rowSize = 10;
        } else {
            rowSize = 20;
        }

        int numRows = (int) Math.Ceiling((float)numVoters / (float)rowSize);
        float xStartPos = 3 * -((rowSize / 2f) - 0.5f); 
        float zStartPos = 3 * ((numRows / 2f) - 0.5f);

        for(int i = 0; i < numRows; i++) {
            int rowVoters = rowSize;
            if(i==numRows-1 && numVoters%rowSize!=0) {
                rowVoters = numVoters%rowSize;
            }
            for(int j = 0; j < rowVoters; j++) {
                voters[voterID] = Instantiate(voterPrefab, new Vector3(xStartPos + j*3, 2.9f, zStartPos - i*3), Quaternion.identity);
                double comp = gammaDistribution.Sample();
                voters[voterID].SetupVoter(voterID, comp, StatsManager.instance.speed, StatsManager.instance.prefAttach, StatsManager.instance.compImp, StatsManager.instance.alphaValue);
                voterID++;
            }
            yield return null;
        }
        StartCoroutine(Delegations());
    }

    /// <summary>
    /// All networks are set up before any role decision, and roles are then assigned one voter per
    /// frame in spawn order.
    /// </summary>
    IEnumerator Delegations() {

        foreach(VoterScript voter in voters) {
            voter.SetupNetwork(StatsManager.instance.networkSize, voters);
        }

        VoterScript[] votersByComp = new VoterScript[numVoters];
        Array.Copy(voters, votersByComp, numVoters);
        Array.Sort(votersByComp, delegate(VoterScript x, VoterScript y) {         
            return (x.percievedCompetence.CompareTo(y.percievedCompetence));
        });
        Array.Reverse(votersByComp);

        for(int i = 0; i < numVoters; i++) {
            voters[i].GuruOrDelegator(votersByComp);
            yield return null;
        }

        StartCoroutine(Votes());
    }


    /// <summary>
    /// Gurus add their power to right or wrong, with a vote of 0 counting as wrong; non-gurus are
    /// skipped but still take a frame each.
    /// </summary>
    IEnumerator Votes()
    {
        int numGurus = 0;
        int highestPower = 0;
        double avgCompetence = 0;
        int right = 0;
        int wrong = 0;

        int vote, power;

        for(int i = 0; i < numVoters; i++) {
            if(voters[i].IsGuru()) {
                numGurus++;
                voters[i].CastVote(out vote, out power);
                if(vote == 0) {
                    wrong += power;
                } else {
                    right += power;
                }
                if(power > highestPower) {
                    highestPower = power;
                }
                avgCompetence += voters[i].GetTrueCompetence()*power;
            }
            yield return null;
        }
        
        // Power-weighted true competence, summed over gurus and divided by numVoters.
        avgCompetence = avgCompetence / numVoters;

        // CSV rounds are numbered from one.
        int roundCount = run + 1;
        // avgCompetence is written in the invariant culture's format so the decimal separator
        // never adds an extra column.
        csvWriter.WriteLine(roundCount + "," + right + "," + wrong + "," + numGurus + "," + highestPower + "," + avgCompetence.ToString(CultureInfo.InvariantCulture)); 
        
        // The row has already been written, so the CSV keeps a tie; the coin flip only decides
        // whether the round counts as correct or incorrect.
        if(right == wrong) {
            if(UnityEngine.Random.Range(0,2)==0) {
                wrong++;
            } else {
                right++;
            }
        }

        // Perceived competence is refreshed only when roundType is exactly 1, while oneShot covers
        // roundType 0.
        if(StatsManager.instance.roundType == 1) {
            foreach(VoterScript voter in voters) {
                voter.UpdatePercievedComp();
            }
        }

        if(right > wrong) {
            StatsManager.instance.correct++;
        } else {
            StatsManager.instance.incorrect++;
        }
    
        // These totals feed the averages that EndSimulation writes.
        StatsManager.instance.numGurusTotal += numGurus;
        StatsManager.instance.avgCompetenceTotal += avgCompetence;
        StatsManager.instance.highestPowerTotal += highestPower;

        if(oneShot) {
            NextRun();
        } else {
            NextVote();
        }
        
    }

    /// <summary>
    /// The summary row divides the StatsManager totals by numRounds; the run ends by clearing
    /// running and loading StatsScene.
    /// </summary>
    void EndSimulation() {
        csvWriter.WriteLine();
        csvWriter.WriteLine("Summary");
        csvWriter.WriteLine("Correct Decisions,Incorrect Decisions,Avg #Gurus,Avg Highest Power,Avg Vote Comp"); 
        csvWriter.WriteLine(
            StatsManager.instance.correct + "," + StatsManager.instance.incorrect + "," + (StatsManager.instance.numGurusTotal/StatsManager.instance.numRounds).ToString(CultureInfo.InvariantCulture) + "," +
            (StatsManager.instance.highestPowerTotal/StatsManager.instance.numRounds).ToString(CultureInfo.InvariantCulture) + "," + (StatsManager.instance.avgCompetenceTotal/StatsManager.instance.numRounds).ToString(CultureInfo.InvariantCulture));
        
        csvWriter.Close();
        StatsManager.instance.running = false;
        SceneManager.LoadScene("StatsScene");
    }
}
