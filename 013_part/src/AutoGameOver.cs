/*
 * Component whose only content is a public Image field, assigned in the Inspector.
 */
using UnityEngine;
using UnityEngine.UI;

public class AutoGameOver : MonoBehaviour
{
    public Image gameOverImage;
}
