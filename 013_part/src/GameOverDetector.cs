/*
 * Holds a game-over Image and a player object, both set in the Inspector.
 */
using UnityEngine;
using UnityEngine.UI;

public class GameOverDetector : MonoBehaviour
{
    public Image gameOverImage;

    public GameObject player;
}
