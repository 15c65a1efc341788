using UnityEngine;

// Ranged enemy using base movement system
public class EnemyRangedAI : EnemyBaseAI
{
    protected override void HandleMovement(float distance)
    {
    }
}
