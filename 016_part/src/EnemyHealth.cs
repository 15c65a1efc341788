/*
 * Counts hits down from hp and destroys this enemy's GameObject once hp reaches exactly zero.
 */
using UnityEngine;

public class EnemyHealth : Health
{
    public int hp;

    public override void TakeDamage()
    {
        Debug.Log("Enemy took dmg.");
        hp -= 1;
        Debug.Log("Enemy hp: " + hp);

        if (hp == 0)
        {
            Die();
        }
    }

    public void Die()
    {
        Destroy(gameObject);
    }
}
