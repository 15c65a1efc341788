using UnityEngine;

public class PlayerDeathHandler : MonoBehaviour
{
    /// <summary>
    /// Other scripts can call this public Die method to handle the player's death.
    /// </summary>
    public void Die()
    {
    }
}
