using UnityEngine;

// Melee enemy using base movement system
public class EnemyMeleeAI : EnemyBaseAI
{
    protected override void HandleMovement(float distance)
    {
    }
}
