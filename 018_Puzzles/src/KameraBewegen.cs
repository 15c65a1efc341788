using UnityEngine;

public class KameraBewegen : MonoBehaviour
{
    public GameObject spieler;    //Referenz auf Spieler

    /// <summary>
    /// Readonly, so the distance cannot be set in the Inspector.
    /// </summary>
    readonly float abstandXZ = 1;
    readonly float hoeheY = 0.2f;

    //Wird jeden Frame aufgerufen und setzt Kamera auf Posiiton des Spielers
    void Update()
    {
        //Der Abstand wird um den gegenteiligen Betrag verschoben, damit der Spieler vor der Kamera ist ins Richtung KameraPos bzw. Blickweite
        Vector3 yAuslesenRotation = new Quaternion { eulerAngles = new Vector3(0, spieler.transform.eulerAngles.y, 0) } * new Vector3(0, 0, abstandXZ);    //Abstand um Y des Spielers auslesen
        // Subtracting puts the camera behind the player along its facing; with abstandXZ 1 and yaw
        // 90, the offset is (1,0,0), so the camera sits one unit toward negative X.
        transform.position = spieler.transform.position - yAuslesenRotation;   //Der Abstand wird um den gegenteiligen Betrag verschoben

        //Höhe der Kamera wird verschoben
        transform.position = new Vector3(transform.position.x, transform.position.y + hoeheY, transform.position.z);

        // Runs after the height lift, so the camera tilts slightly down toward the player's pivot.
        transform.LookAt(spieler.transform);
    }
}
