/*
 * Turns player ability calls into effector triggers and jokes on a shared BarkSystem. Each ability
 * first checks bs.blubTime, which works as a cooldown: at zero or below a new joke may start, and
 * each joke adds its own delay that BarkSystem.Update counts down.
 */
using UnityEngine;

public class Ability : MonoBehaviour
{

    public BEffector fastPush;
    public BEffector leadIn;
    public BEffector punchLine;
    public BEffector monolouge;

    public BarkSystem bs;

    public void TriggerAbility1()
    {
        if (bs.blubTime <= 0)
        {
            // Integer Range excludes 100, so this gives 0 to 99. Values of 50 and above, half of
            // them, pick the fast joke with a 0.01 s cooldown; the rest pick the two-stage joke
            // with 3 s.
            int num = Random.Range(0, 100);
            if (num >= 50)
            {
                fastPush.Trigger();
                bs.blubTime += 0.01f;
                bs.joke(1);
            }
            else
            {
                leadIn.Trigger();
                punchLine.Trigger();
                bs.blubTime += 3f;
                bs.joke(2);
            }
            Debug.Log("Used Ability 1");
        }
    }

    public void HoldAbility2()
    {
        if (bs.blubTime <= 0)
        {
            monolouge.Trigger();
            bs.blubTime += 4.5f;
            bs.joke(3);
        }
        else
        {
            monolouge.Trigger();
            bs.blubTime = bs.monoTime;
        }
    }

    public void ReleaseAbility2()
    {
        // The monologue ends only on its last line and only when monoTimer is exactly zero.
        if (bs.monoPlace == bs.monologe.Length - 1)
        {
            if (bs.monoTimer == 0)
            {
                bs.monoPlace = 0;
                monolouge.Stop();
                bs.blubTime = -1;
            }
        }
    }

    public void HoldAbility3()
    {
        if (bs.blubTime <= 0)
        {
            fastPush.Trigger();
            bs.blubTime += 0.0f;
            bs.joke(4);
        }
        else
        {
            //If Monologing
            if (bs.blubTime > 0)
            {
                if (bs.monoPlace == bs.monologe.Length - 1)
                {
                    bs.blubTime = 0;
                    bs.isMono = false;
                    bs.blubr.SetActive(false);
                    fastPush.Trigger();
                }
            }
            fastPush.Trigger();
            bs.blubTime = -999;

        }
    }

    public void ReleaseAbility3()
    {
        fastPush.Stop();
        bs.blubTime = -1;
    }
}
