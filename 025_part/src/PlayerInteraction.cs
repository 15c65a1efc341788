/*
 * Interaction settings: a search radius, a layer mask for interactables, and a key that defaults
 * to E.
 */
using UnityEngine;

public class PlayerInteraction : MonoBehaviour
{
    [Header("Interaction")]
    public float interactRadius = 1.2f;
    public LayerMask interactableLayer;
    public KeyCode interactKey = KeyCode.E;
}
