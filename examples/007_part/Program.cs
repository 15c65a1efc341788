// Host for 007's two mini games: the rhythm game's manager (notes report hits and misses, the last note ends the
// level) and the memory cards (clicks turn cards; the controller keeps pairs and turns the others back).
using System;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

static class Program
{
    static void Main()
    {
        Host.EchoLogs = false;
        Host.SetBuildScenes("Rhythm", "Results");
        var manager = new GameObject("GameManager", typeof(AudioSource)).AddComponent<GameManager>();
        manager.theMusic = manager.GetComponent<AudioSource>();
        manager.theMusic.clip = AudioClip.Create("song", 44100, 2, 44100, false);
        // The run of five hits, one miss and three hits crosses the first threshold of 4 before
        // the miss, so the prints show how the multiplier text reacts.
        manager.multiplierThresholds = new[] { 4, 8 };
        manager.scoreText = new GameObject("ScoreText").AddComponent<TextMeshProUGUI>();
        manager.multiText = new GameObject("MultiText").AddComponent<TextMeshProUGUI>();
        manager.sceneToLoad = "Results";
        // The song lasts 1 s (44100 samples at 44100 Hz), and the 1 s step after the last note
        // reaches its end.
        manager.theMusic.Play();

        // Each character is one note: H calls NoteHit and anything else calls NodeMissed, and five
        // frames pass before the texts are printed.
        foreach (char note in "HHHHHMHHH")
        {
            if (note == 'H') manager.NoteHit(); else manager.NodeMissed();
            Host.Step(5);
            Console.WriteLine((note == 'H' ? "hit:  " : "miss: ") + manager.scoreText.text + "  " + manager.multiText.text);
        }
        manager.EndLevelSequence();
        Console.WriteLine("last note: PlayerPrefs ScoreSaved = " + PlayerPrefs.GetInt("ScoreSaved") + ", scene = " + SceneManager.GetActiveScene().name);
        Host.StepSeconds(1f);
        Console.WriteLine("song over: scene = " + SceneManager.GetActiveScene().name);

        var controller = new GameObject("CardController").AddComponent<CardController>();
        // The controller gets one second, and each 1.1 s step below goes past it.
        controller.timeRemaining = 1f;
        var back = Sprite.Named("back");
        var cards = new Card[4];
        string[] icons = { "star", "moon", "star", "moon" };
        var sprites = new System.Collections.Generic.Dictionary<string, Sprite> { { "star", Sprite.Named("star") }, { "moon", Sprite.Named("moon") } };
        for (int i = 0; i < 4; i++)
        {
            cards[i] = new GameObject("Card" + i, typeof(AudioSource)).AddComponent<Card>();
            cards[i].efeito = cards[i].GetComponent<AudioSource>();
            cards[i].iconImage = cards[i].gameObject.AddComponent<Image>();
            cards[i].hiddenIconSprite = back;
            // Cards 0 and 2 both show star and cards 1 and 3 both show moon, so the first pair
            // clicked differs and the second matches.
            cards[i].setIconSprite(sprites[icons[i]]);
            cards[i].Hide();
        }
        // Prints each card's current sprite name, which tells face-up cards from hidden ones.
        Action show = () => Console.WriteLine("  cards: " + string.Join(" ", Array.ConvertAll(cards, c => c.iconImage.sprite.name)));
        Console.WriteLine("click Card0, Card1 (star, moon):"); cards[0].OnCardClick(); cards[1].OnCardClick(); show();
        Host.StepSeconds(1.1f); Console.WriteLine("1.1 s later:"); show();
        // Card0 is clicked again after the mismatch, and with Card2 it makes the star pair.
        Console.WriteLine("click Card0, Card2 (star, star):"); cards[0].OnCardClick(); cards[2].OnCardClick(); show();
        Host.StepSeconds(1.1f); Console.WriteLine("1.1 s later:"); show();
    }
}
