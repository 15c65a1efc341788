/*
 * Only holds Inspector-assigned references to two objects, sprites and a TextMeshPro text; it
 * defines no behaviour.
 */
using TMPro;
using UnityEngine;

public class Spieler : MonoBehaviour
{
    public GameObject gewinnEins;
    public GameObject gewinnZwei;
    public Sprite[] spriteFeld;
    public TextMeshProUGUI infoAnzeige;
}
