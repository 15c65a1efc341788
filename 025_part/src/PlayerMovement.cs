/*
 * Defines four movement states and a player component with speeds for ground, climbing and water.
 * It also holds stamina drain and regen settings with a regen delay, a fast-drop velocity, and a
 * climb check point and radius with separate tree, vine and water layer masks.
 */
using UnityEngine;

public enum MovementState
{
    Ground,
    Tree,
    Vine,
    Water
}

/// <summary>
/// Unity adds a Rigidbody2D and an Animator when this component is added, and it blocks their
/// removal.
/// </summary>
[RequireComponent(typeof(Rigidbody2D))]
[RequireComponent(typeof(Animator))]
public class PlayerMovement : MonoBehaviour
{
    [Header("Movement Speeds")]
    public float groundSpeed = 5f;
    public float climbSpeed = 3f;
    public float waterSpeed = 2.5f;

    [Header("Stamina")]
    public float maxStamina = 5f;
    public float staminaDrainPerSecond = 1f;
    public float staminaRegenPerSecond = 2f;
    public float staminaRegenDelay = 0.5f;

    public float CurrentStamina => currentStamina;

    [Header("Instant Drop Settings")]
public float dropVelocity = -8f;

private bool fallingFast = false;


    [Header("Climb Detection")]
    public Transform climbCheckPoint;
    public float climbCheckRadius = 0.3f;
    public LayerMask treeLayer;
    public LayerMask vineLayer;
    public LayerMask waterLayer;

    private Rigidbody2D rb;
    /// <summary>
    /// The setter is private, so only this class sets it, while other classes can read it.
    /// </summary>
    public bool JustLanded { get; private set; }

    private MovementState state = MovementState.Ground;
    public MovementState CurrentState => state;
    public MovementState PreviousState => previousState;


    // State tracking
    private MovementState previousState;

    // Stamina state
    private float currentStamina;
    private float staminaRegenTimer;
}
