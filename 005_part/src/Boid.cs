/*
 * Carries a boid's speed and acceleration limits, its effect list and its walk-sound frequency.
 */
using UnityEngine;
using System.Collections.Generic;

public class Boid : MonoBehaviour
{
    public BEffector effector;

    public List<EffectData> bEffectors;
    [HideInInspector] public Vector2 influenced;

    public float maxSpeed;
    public float maxAccel;
    public float influenceToSpeed;

    public float WalkSFXFrequency;

    public void AddEffect(ref EffectData effect)
    {

    }


}
