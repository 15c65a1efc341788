/*
 * A Unity component whose public methods each fill the same four TextMeshPro labels with the
 * results of a small self-contained demonstration: variables, arithmetic, branches, logical
 * operators, loops with random numbers, arrays, strings, method calls, lists and PlayerPrefs
 * storage. The public methods share no state except the four label fields, so they can run in any
 * order, each overwriting what the previous one wrote. The branch and logic demos assign a label
 * only when its condition holds, so a label whose condition fails keeps older text. The private
 * helpers are reached through MethodenAufrufe, GenerischeListen and the two loading methods.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;

public class Kurs : MonoBehaviour
{
    /// <summary>
    /// Every public method writes to these labels, so all four need a reference before any method
    /// runs, or the first assignment throws a NullReferenceException.
    /// </summary>
    public TextMeshProUGUI ausgabe1;
    public TextMeshProUGUI ausgabe2;
    public TextMeshProUGUI ausgabe3;
    public TextMeshProUGUI ausgabe4;

    public void VariablenUndDatentypen() {
        int a = 5;
        float b = -2.8f;
        string f = "Hallo Welt";
        bool h = true;

        ausgabe1.text = "int-Variable: " + a.ToString();
        // float.ToString uses the current culture, so this can print -2,8 instead of -2.8.
        ausgabe2.text = "float-Variable: " + b.ToString();
        ausgabe3.text = "string-Variable: " + f;
        ausgabe4.text = "boolesche Variable: " + h.ToString();
    }

    public void Rechenoperatoren() {
        int a = 21;
        // a ends at 34 (21 + 3 + 10), while b and f are only assigned, and h becomes about 2.7
        // (1.8 × 1.5).
        a += 3;
        a += 10;

        int b, f;
        b = 3;
        f = 2;

        float h = 1.8f;
        h *= 1.5f;

        ausgabe1.text = "1. Ergebnis: " + a.ToString();
        ausgabe2.text = "2. Ergebnis: " + b.ToString();
        ausgabe3.text = "3. Ergebnis: " + f.ToString();
        ausgabe4.text = "4. Ergebnis: " + h.ToString();
    }

    public void Verzweigungen() {
        // With a at 25 the labels read "Größer als 20", "Kleiner als 30", "Größer als 10" and
        // "Gleich 25"; the first label is built in two steps with +=.
        int a = 25;

        // if-Verzweigung ohne else
        if (a > 20) {
            ausgabe1.text = "Größer ";
            ausgabe1.text += "als 20";
        }

        // if-Verzweigung ohne else
        if (a < 30) {
            ausgabe2.text = "Kleiner als 30";
        }

        // if-Verzweigung mit einer else-Verzweigung
        if (a <= 10) {
            ausgabe3.text = "Kleiner oder gleich 10";
        }
        else {
            ausgabe3.text = "Größer als 10";
        }

        // if-Verzweigung mit 3 möglichen Zuständen
        if (a > 25) {
            ausgabe4.text = "Größer als 25";
        }
        else if (a == 25) {
            ausgabe4.text = "Gleich 25";
        }
        else {
            ausgabe4.text = "Kleiner als 25";
        }
    }

    public void LogischeVerknuepfungen() {
        // With a at 25 all four conditions hold, so all four labels are set; for other values some
        // labels keep their earlier text.
        int a = 25;

        // UND-Operator
        if (a > 20 && a < 30) {
            ausgabe1.text = "Zwischen 20 und 30";
        }

        // ODER-Operator
        if (a < 10 || a > 20) {
            ausgabe2.text = "Kleiner als 10 oder größer als 20";
        }

        // Kombination von ODER und UND - Punktrechnung geht vor Strichrechnung
        if ((a > 20 && a < 30) || (a > 120 && a < 130)) {
            ausgabe3.text = "Zwischen 20 und 30 oder zwischen 120 und 130";
        }

        // NICHT-Operator
        if (!(a > 120 && a < 130)) {
            ausgabe4.text = "Nicht zwischen 120 und 130";
        }
    }

    public void SchleifenUndZufallszahlen() {
        string s = "";
        int i, a;

        // for-Schleife
        for (i = 1; i <= 10; i++) {
            // Each number is followed by three spaces, so the line ends with a trailing separator.
            s += i.ToString() + "   ";
        }
        ausgabe1.text = s;

        // for-Schleife mit Zufallszahlen ganzer Zahlen
        s = "";
        for (i = 1; i <= 10; i++) {
            // The int overload of Random.Range excludes the upper bound, giving die values 1 to 6.
            a = Random.Range(1, 7);
            s += a.ToString() + "   ";
        }
        ausgabe2.text = s;

        // for-Schleife mit Zufallszahlen für Fließkomma-Zahlen
        s = "";
        for (i = 1; i <= 5; i++) {
            // The float overload includes both bounds, so values lie between 2.5 and 2.8
            // inclusive.
            s += Random.Range(2.5f, 2.8f).ToString() + "   ";
        }
        ausgabe3.text = s;

        // do-Schleife
        s = "";
        // The body runs at least once and stops right after a 6, so the last number shown is
        // always 6 and the line length is not bounded.
        do {
            a = Random.Range(1, 7);
            s += a.ToString() + "   ";
        }
        while (a != 6);
        ausgabe4.text = s;
    }

    public void Datenfelder() {
        int[] daten1 = new int[5];
        daten1[0] = 12;
        daten1[1] = -5;
        daten1[2] = 18;
        daten1[3] = 6;
        daten1[4] = -3;

        int[,] daten2;
        daten2 = new int[3, 8];
        // GetUpperBound returns the last index (2 for rows, 7 for columns), which is why the loops
        // use <= to cover all 3 × 8 cells.
        for (int i = 0; i <= daten2.GetUpperBound(0); i++) {
            for (int j = 0; j <= daten2.GetUpperBound(1); j++) {
                daten2[i, j] = Random.Range(1, 7);
            }
        }

        string output;

        output = "";
        for (int i = 0; i < daten1.Length; i++) {
            output += daten1[i].ToString() + "   ";
        }
        ausgabe1.text = output;

        output = "";
        // Each of the three rows goes to its own label; these loops differ only in the row index.
        for (int j = 0; j <= daten2.GetUpperBound(1); j++) {
            output += daten2[0, j].ToString() + "   ";
        }
        ausgabe2.text = output;

        output = "";
        for (int j = 0; j <= daten2.GetUpperBound(1); j++) {
            output += daten2[1, j].ToString() + "   ";
        }
        ausgabe3.text = output;

        output = "";
        for (int j = 0; j <= daten2.GetUpperBound(1); j++) {
            output += daten2[2, j].ToString() + "   ";
        }
        ausgabe4.text = output;
    }

    public void Zeichenketten() {
        string text = "Das ist Nummer 42";
        ausgabe1.text = "Ganzer Text: " + text;
        // Substring(0, 3) gives "Das" and the last character gives "2".
        ausgabe2.text = "Zwei Teiltexte: " + text.Substring(0, 3) + " / " + text.Substring(text.Length - 1, 1);

        // The last two characters "42" become 42, shown as 60 after adding 18; text not ending in
        // digits would make Convert.ToInt32 throw a FormatException.
        int zahl = System.Convert.ToInt32(text.Substring(text.Length - 2, 2));
        ausgabe3.text = "Zahl, erhöht: " + (zahl + 18).ToString();

        float a = 1 / 7f;
        float b = 1000 / 7f;
        // {0,8:0.000} right-aligns in 8 characters with three decimals, so 1/7 shows as "   0.143"
        // and 1000/7 as "   142.9".
        ausgabe4.text = string.Format("1. Zahl: {0,8:0.000}, 2. Zahl: {1,8:0.0}", a, b);        
    }

    private void Hallo() {
        ausgabe1.text = "Hallo Welt";
    }

    private void GibSummeAus(int a, int b) {
        int ergebnis;
        ergebnis = a + b;
        // Called with 12 and 7, this shows "Summe: 19".
        ausgabe2.text = "Summe: " + ergebnis.ToString();
    }

    private int BerechneSumme(int a, int b) {
        return a + b;
    }

    /// <summary>
    /// The array is passed as a reference, so the caller's array changes: 22, 7, 13 become 44, 14,
    /// 26.
    /// </summary>
    private void Verdoppeln(int[] zahlen) {
        for (int i = 0; i < zahlen.Length; i++) {
            zahlen[i] *= 2;
        }
    }

    public void MethodenAufrufe() {
        // Methode ohne Parameter
        Hallo();

        int a = 12;
        int b = 7;

        // Methode mit Parametern und ohne Rückgabe
        GibSummeAus(a, b);

        // Methode mit Parametern und Rückgabe
        int summe = BerechneSumme(a, b);
        ausgabe3.text = "Summe: " + summe.ToString();

        //Methode mit Parametern, die "per Referenz" übergeben werden
        int[] zahlen = new int[3];
        zahlen[0] = 22;
        zahlen[1] = 7;
        zahlen[2] = 13;
        Verdoppeln(zahlen);

        string text = "";
        for (int i = 0; i < zahlen.Length; i++) {
            text += zahlen[i].ToString() + "   ";
        }
        ausgabe4.text = "Nach dem Verdoppeln: " + text;
    }

    public void GenerischeListen() {
        List<int> zahlen = new List<int>();
        zahlen.Add(12);
        zahlen.Add(-5);
        zahlen.Add(6);
        zahlen.Add(-3);
        AusgabeListe(zahlen, ausgabe1);

        // The list goes from 12, -5, 6, -3 to -8, 12, -5, 6, -3, then drops its last and first
        // entries, leaving -8, 12, -5, 6 and finally 12, -5, 6.
        zahlen.Insert(0, -8);
        AusgabeListe(zahlen, ausgabe2);

        zahlen.RemoveAt(zahlen.Count - 1);
        AusgabeListe(zahlen, ausgabe3);

        zahlen.RemoveAt(0);
        AusgabeListe(zahlen, ausgabe4);
    }

    /// <summary>
    /// Joins the elements, each followed by three spaces, into the given label; an empty list
    /// yields an empty label.
    /// </summary>
    private void AusgabeListe(List<int> zahlen, TextMeshProUGUI ausgabeX) {
        string output = "";
        for (int i = 0; i < zahlen.Count; i++) {
            output += zahlen[i].ToString() + "   ";
        }
        ausgabeX.text = output;
    }

    /// <summary>
    /// Produces the same text as AusgabeListe, using foreach instead of an index.
    /// </summary>
    private void AusgabeListe2(List<int> zahlen, TextMeshProUGUI ausgabeX) {
        string output = "";
        foreach (int zahl in zahlen) {
            output += zahl.ToString() + "   ";
        }
        ausgabeX.text = output;
    }

    private void DatenSpeichern() {
        int int1 = 5;
        float float1 = -2.8f;
        string str1 = "Hallo Welt";
        int zahl = 1;

        PlayerPrefs.SetInt("ganzeZahl", int1);
        PlayerPrefs.SetFloat("kommaZahl", float1);
        PlayerPrefs.SetString("infoText", str1);
        // PlayerPrefs has no bool setter, so the flag is stored as 1 or 0.
        if (zahl != 0) {
            PlayerPrefs.SetInt("spielerAktiv", 1);
        }
        else {
            PlayerPrefs.SetInt("spielerAktiv", 0);
        }
        // Save writes the values to storage now rather than waiting for the application to quit.
        PlayerPrefs.Save();
    }

    private void DatenLaden() {
        int int1 = 0;
        float float1 = 0f;
        string str1 = "";
        bool bool1 = false;

        // Each HasKey check keeps the default (0, 0, empty string, false) when the key is missing.
        if (PlayerPrefs.HasKey("ganzeZahl")) {
            int1 = PlayerPrefs.GetInt("ganzeZahl");
        }
        if (PlayerPrefs.HasKey("kommaZahl")) {
            float1 = PlayerPrefs.GetFloat("kommaZahl");
        }
        if (PlayerPrefs.HasKey("infoText")) {
            str1 = PlayerPrefs.GetString("infoText");
        }
        if (PlayerPrefs.HasKey("spielerAktiv")) {
            // Any stored value other than 1 reads as false.
            if (PlayerPrefs.GetInt("spielerAktiv") == 1) {
                bool1 = true;
            }
            else {
                bool1 = false;
            }
        }

        ausgabe1.text = "int-Variable: " + int1.ToString();
        ausgabe2.text = "float-Variable: " + float1.ToString();
        ausgabe3.text = "string-Variable: " + str1;
        ausgabe4.text = "bool-Variable: " + bool1.ToString();
    }

    /// <summary>
    /// Saving first means the load shows 5, -2.8, "Hallo Welt" and True.
    /// </summary>
    public void LadenNachSpeicherung() {
        DatenSpeichern();
        DatenLaden();
    }

    public void LadenOhneSpeicherung() {
        // DeleteAll clears every PlayerPrefs key of the application, not just these four, so the
        // load then shows only the defaults.
        PlayerPrefs.DeleteAll();
        DatenLaden();
    }
}
