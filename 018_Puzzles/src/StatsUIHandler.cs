/*
 * Fills a results screen from the persistent StatsManager when the scene starts, and returns to
 * the menu on request. Start copies the correct and incorrect counts, divides the accumulated
 * totals by numRounds to show per-round averages, and turns the three numeric settings back into
 * the None/Low/Med/High labels used on the setup buttons.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class StatsUIHandler : MonoBehaviour
{
    public Text correctNum, incorrectNum, guruNum, powerNum, compNum, avgCompVal, compImpVal, prefAttachVal;
    // Start is called before the first frame update
    void Start()
    {
        
        correctNum.text = StatsManager.instance.correct.ToString();
        incorrectNum.text = StatsManager.instance.incorrect.ToString();
        // This is float division, so a numGurusTotal of 30 over 10 rounds shows 3, and a numRounds
        // of 0 gives Infinity or NaN instead of throwing.
        guruNum.text = (StatsManager.instance.numGurusTotal / StatsManager.instance.numRounds).ToString();
        powerNum.text = (StatsManager.instance.highestPowerTotal / StatsManager.instance.numRounds).ToString();
        // avgCompetenceTotal is a double, so this average is computed in double precision.
        compNum.text = (StatsManager.instance.avgCompetenceTotal / StatsManager.instance.numRounds).ToString();

        // A value outside the listed cases leaves the label's existing text unchanged.
        switch (StatsManager.instance.compGain)
        {
            case 4:
                avgCompVal.text = "Low";
                break;
            case 8:
                avgCompVal.text = "Med";
                break;
            case 12:
                avgCompVal.text = "High";
                break;
        }

        switch (StatsManager.instance.compImp)
        {
            case 0:
                compImpVal.text = "None";
                break;
            // This case matches only because 0.5f is exactly the value that the setter stores.
            case 0.5f:
                compImpVal.text = "Low";
                break;
            case 1:
                compImpVal.text = "Med";
                break;
            case 2:
                compImpVal.text = "High";
                break;
        }

        switch (StatsManager.instance.prefAttach)
        {
            case 0:
                prefAttachVal.text = "None";
                break;
            case 0.5f:
                prefAttachVal.text = "Low";
                break;
            case 1:
                prefAttachVal.text = "Med";
                break;
            case 2:
                prefAttachVal.text = "High";
                break;
        }
    }

    public void Back()
    {
        SceneManager.LoadScene("MenuScene");
    }

}
