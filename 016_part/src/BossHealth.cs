/*
 * Counts boss hits down and routes death through Boss.EnterDead, which then starts RestartGame
 * here.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class BossHealth : Health
{
    public int hp;
    public Boss boss;

    public override void TakeDamage()
    {
        Debug.Log("Enemy took dmg.");
        hp -= 1;
        Debug.Log("Enemy hp: " + hp);

        // Only an exact zero calls Die, so later hits push hp negative without calling it again.
        if (hp == 0)
        {
            Die();
        }
    }

    public void Die()
    {
        boss.EnterDead();
    }

    public IEnumerator RestartGame()
    {
        yield return new WaitForSeconds(2f);
        GameManager.Instance.LoadNextScene();
    }
}
