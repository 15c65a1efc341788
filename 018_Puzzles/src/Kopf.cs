/*
 * Steers the head's Rigidbody with the arrow keys and shows a running time and score. Collecting
 * prey adds a point, moves the prey and drops the last tail segment. Hitting the border, here or
 * through Segment calling RandGetroffen, costs a point. At 10 points the timer stops and Segment1
 * and the head are destroyed.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;

public class Kopf : MonoBehaviour
{
    Rigidbody rb;
    private List<GameObject> segmentListe;
    private int anzahlPunkte;
    public TextMeshProUGUI punkteAnzeige;
    private float zeitStart;
    private bool spielGestartet;
    public TextMeshProUGUI zeitAnzeige;


    void Start()
    {
        rb = GetComponent<Rigidbody>();

        // Index 0 is the head, followed by Segment1 to Segment10, so the list starts with 11
        // entries.
        segmentListe = new List<GameObject>() { GameObject.Find("Kopf") };

        for (int index = 1; index <= 10; index++)
        {
            string name = "Segment" + index;
            segmentListe.Add(GameObject.Find(name));
        }

        spielGestartet = true;
        zeitStart = Time.time;
    }

    void Update()
    {
        // At most one 40-unit push is applied per frame, with priority up, down, right, left.
        if (Input.GetKey(KeyCode.UpArrow))
        {
            rb.AddForce(0, 0, 40);
        }
        else if (Input.GetKey(KeyCode.DownArrow))
        {
            rb.AddForce(0, 0, -40);
        }
        else if (Input.GetKey(KeyCode.RightArrow))
        {
            rb.AddForce(40, 0, 0);
        }
        else if (Input.GetKey(KeyCode.LeftArrow))
        {
            rb.AddForce(-40, 0, 0);
        }

        if (spielGestartet)
        {
            // Width 6 with one decimal, so 12.345 seconds shows as "  12.3".
            zeitAnzeige.text = string.Format("Zeit: {0,6:0.0} sec.",
                                             Time.time - zeitStart);
        }
    }

    void OnTriggerEnter(Collider coll)
    {
        if (coll.gameObject.CompareTag("Beute"))
        {
            Vector3 altePosition = coll.gameObject.transform.position;

            anzahlPunkte = anzahlPunkte + 1;
            punkteAnzeige.text = "Punkte: " + anzahlPunkte;

            Vector3 posSchlange;
            Vector3 zaehlVektor;

            // Rerolls until the new spot is at least 3 units from the old one; from (0,0.2,0), the
            // candidate (1,0.2,2) at about 2.24 is rejected.
            do
            {
                float x = Random.Range(-4.0f, 4.0f);
                float y = 0.2f;
                float z = Random.Range(-4.0f, 4.0f);
                posSchlange = new Vector3(x, y, z);
                zaehlVektor = posSchlange - altePosition;
            } while (zaehlVektor.magnitude < 3);

            coll.gameObject.transform.position = posSchlange;

            // Drops the last segment and the hinge on the new last entry; Count > 2 keeps the head
            // and one segment, which is reached after nine pickups.
            if (segmentListe.Count > 2)
            {
                Destroy(segmentListe[segmentListe.Count - 2].GetComponent<HingeJoint>());
                Destroy(segmentListe[segmentListe.Count - 1]);
                segmentListe.RemoveAt(segmentListe.Count - 1);
            }


            if (anzahlPunkte >= 10)
            {
                spielGestartet = false;
                Destroy(GameObject.Find("Segment1"));
                Destroy(GameObject.Find("Kopf"));
            }
        }
    }

    void OnCollisionEnter(Collision coll)
    {

        if (coll.gameObject.CompareTag("Rand"))
        {
            RandGetroffen();
        }

    }

    public void RandGetroffen()
    {
        anzahlPunkte = anzahlPunkte - 1;
        punkteAnzeige.text = "Punkte: " + anzahlPunkte;
    }
}
