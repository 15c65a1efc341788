/*
 * Gates damage with three states: a hit subtracts hp only while Vulnerable, and each hit opens an
 * IFrames window that Invoke closes after iFrames seconds. At zero hp the player is deactivated
 * and the camera goes Static. ReloadScene then runs on GameManager and, two seconds later,
 * respawns the player prefab at the respawn point indexed by the active scene's build index.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class PlayerHealth : Health
{
    public State state;
    public enum State
    {
        Vulnerable,
        IFrames,
        Dead
    }

    public GameObject mediumBubble;
    public GameObject smallBubble;
    public GameObject Outline;
    public GameObject puls;
    public GameObject[] bubbleGO;
    public MiniBubble[] miniBubbles;
    public int hp;
    public float iFrames;

    public void AddHealth()
    {
        hp += 1;
    }

    public override void TakeDamage()
    {
        if (state == State.Vulnerable)
        {
            Debug.Log("Player took dmg.");
            hp -= 1;
            Debug.Log("Player hp: " + hp);
        }

        // This check runs even for hits ignored during IFrames, so each such hit queues one more
        // EnterVulnerable call, and the earliest one still ends the window.
        if (hp == 0)
        {
            EnterDead();
            return;
        }
        EnterIFrames();

    }

    public void EnterIFrames()
    {
        state = State.IFrames;
        Invoke(nameof(EnterVulnerable), iFrames);
    } 

    public void EnterVulnerable() 
    {
        if(state != State.Dead)
        state = State.Vulnerable;
    }

    public void EnterDead()
    {
        state = State.Dead;
        gameObject.SetActive(false);
        CameraManager.Instance.cameraMode = CameraManager.CameraMode.Static;
        // The coroutine starts on GameManager because this GameObject was just deactivated and
        // cannot run it itself.
        GameManager.Instance.StartCoroutine(ReloadScene());
    }

    public void SetUpBubbles()
    {
        bubbleGO = new GameObject[4];
        bubbleGO[0] = mediumBubble;
        bubbleGO[1] = mediumBubble;
        bubbleGO[2] = mediumBubble;
        bubbleGO[3] = smallBubble;

        miniBubbles = new MiniBubble[4];
    }

    public IEnumerator ReloadScene()
    {
        yield return new WaitForSeconds(2);
        Instantiate(GameManager.Instance.player, GameManager.Instance.respawnPosition[UnityEngine.SceneManagement.SceneManager.GetActiveScene().buildIndex].transform.position, UnityEngine.Quaternion.identity);
        CameraManager.Instance.cameraMode = CameraManager.CameraMode.Follow;
    }
}
