/*
 * Holds Inspector references to an Animator, an animation name and a button, and defines no
 * methods.
 */
using UnityEngine;
using UnityEngine.UI;

public class PlayAnimation : MonoBehaviour
{
    public Animator animator;
    public string animationName;
    public Button yourButton; 

}
