/*
 * Drives a lane-crossing game object. Update moves it one unit per arrow-key press, scores when it
 * reaches the bank opposite its start side, then flips which side counts as the start, and runs a
 * 30-second countdown. Touching a trigger tagged "Fahrzeug" costs a life and deactivates the
 * object; while lives remain, NeuesLeben resets it at the lower start a second later.
 * spielGestartet turns false on time-out or when the last life is lost.
 */
using UnityEngine;
using UnityEngine.UI;

public class Frosch : MonoBehaviour
{
    private float zeitStart;

    /// <summary>
    /// True while the goal is the top bank (y above 2.1); false while the goal is the bottom bank
    /// (y below -1.1).
    /// </summary>
    private bool startUnten = true;
    public bool spielGestartet = true;
    public AudioClip springenAudio;
    public AudioClip punktAudio;
    public AudioClip lebenWegAudio;
    public AudioClip verlorenAudio;
    public AudioClip endeAudio;
    private int leben = 3;
    private int punkte = 0;
    public Text punkteAnzeige;
    public Text lebenAnzeige;
    public Text infoAnzeige;

    void Start()
    {
        zeitStart = Time.time;  // Start Zeitmessung
    }


    void Update()
    {
        // Bewegung des Frosches
        float vertikalAlt = transform.position.y;
        float vertikalNeu = vertikalAlt;
        if (Input.GetKeyDown(KeyCode.UpArrow)) 
        {
            vertikalNeu = vertikalNeu + 1.0f;
            // Clamps at the top: moving up from 3 gives 4, which is set back to 3, so no move is
            // registered.
            if(vertikalNeu > 3.1f) vertikalNeu = 3f; 
        }
        else if (Input.GetKeyDown(KeyCode.DownArrow)) 
        {
            vertikalNeu = vertikalNeu - 1.0f;
            if(vertikalNeu < -2.1f) vertikalNeu = -2f;
        }
        transform.position = new Vector2(transform.position.x, vertikalNeu);    // Frosch um eine Spur nach oben oder unten bewegen 
        if(vertikalNeu != vertikalAlt)       // Bewegung erfolgt
        {
            // From -2, five presses up reach 3 and score a point; the next point then needs five
            // presses down to -2.
            if((startUnten && vertikalNeu > 2.1f) || (!startUnten && vertikalNeu < -1.1f))  // Frosch hat das gegenüberliegende Ufer erreicht
            {
                punkte++;
                punkteAnzeige.text = "Punkte: " + punkte.ToString();
                AudioSource.PlayClipAtPoint(punktAudio, transform.position);
                startUnten = !startUnten;   // Wechsel auf die Startseite
            }
            else
            {
                AudioSource.PlayClipAtPoint(springenAudio, transform.position);
            }
        }
        // Zeitbestimmung und Anzeige 
        float restzeit;
        // For example, 12.3 seconds after Start, 17.7 seconds remain, which is shown rounded to
        // whole seconds.
        restzeit = 30f - (Time.time - zeitStart);
        if(restzeit > 0.5f) 
        {
            infoAnzeige.text = string.Format("Noch {0,1:0} sec.", restzeit);
        }
        else
        {
            // An inactive object no longer gets Update, so this end branch runs only once.
            gameObject.SetActive(false);
            infoAnzeige.text = "Ende";
            spielGestartet = false;
            AudioSource.PlayClipAtPoint(endeAudio, transform.position);
        }
    }


    private void OnTriggerEnter2D(Collider2D coll) 
    {
        if (coll.gameObject.CompareTag("Fahrzeug"))       // Frosch wird von einem Fahrzeug erwischt
        {
            leben--;
            lebenAnzeige.text = "Leben: " + leben.ToString();
            gameObject.SetActive(false);
            if(leben > 0) 
            {
                // NeuesLeben reactivates the object one second after it was hidden.
                Invoke("NeuesLeben", 1.0f);
                AudioSource.PlayClipAtPoint(lebenWegAudio, transform.position);
            }
            else
            {
                infoAnzeige.text = "Verloren";
                spielGestartet = false;
                AudioSource.PlayClipAtPoint(verlorenAudio, transform.position);
            }
        }
    }
 

    private void NeuesLeben()   // Frosch in Ruhelage bei neuem Leben
    {
        // Resetting x to 0 and startUnten to true means the next point again needs the top bank.
        transform.position = new Vector2(0f, -2f);
        startUnten = true;
        gameObject.SetActive(true);
    }
}
