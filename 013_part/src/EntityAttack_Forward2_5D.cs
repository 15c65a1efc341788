using UnityEngine;

// This script manages the arm attack with yaw rotation and slash effect
public class EntityAttack_Forward2_5D : MonoBehaviour
{
    public void Attack()
    {
    }
}
