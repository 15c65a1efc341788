using UnityEngine;

// Tank enemy using base movement system
public class EnemyTankAI : EnemyBaseAI
{
    protected override void HandleMovement(float distance)
    {
    }
}
