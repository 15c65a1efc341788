/*
 * Links an Ability component and a BarkSystem set in the Inspector.
 */
using UnityEngine;

public class PlayerInput : MonoBehaviour
{
    public Ability ab;
    public BarkSystem bs;
}
