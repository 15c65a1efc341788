/*
 * Declares a MonoBehaviour component with no fields or methods.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.SceneManagement;

public class Fps : MonoBehaviour
{
}
