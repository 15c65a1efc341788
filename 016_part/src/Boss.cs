/*
 * Tracks the boss fight with two separate enums, a lifecycle state and an attack pattern. Each
 * enum changes only through its own Enter method, so outside callers such as BossHealth drive
 * every transition. Entering Dead is the only transition with a side effect: it starts
 * BossHealth.RestartGame, which waits two seconds and then asks GameManager to load the next
 * scene.
 */
using System.Numerics;
using UnityEngine;
using UnityEngine.SceneManagement;

using Vector2 = UnityEngine.Vector2;
using Vector3 = UnityEngine.Vector3;
using Quaternion = UnityEngine.Quaternion;
using UnityEngine.EventSystems;

public class Boss : MonoBehaviour
{
    public State state;
    public Pattern pattern;
    public enum State
    {
        Waiting,
        Battle,
        Dead
    }
    public enum Pattern
    {
        NoPattern,
        Pattern1,
        Pattern2,
        Pattern3
    }
    public Animator anim;
    public BossHealth health;
    public GameObject arm1;
    public GameObject arm2;
    public GameObject bulletSpawnPoint1;
    public GameObject bulletSpawnPoint2;
    public GameObject bossBullet;
    public GameObject enemyGO;
    public Transform enemySpawnPoint1;
    public Transform enemySpawnPoint2;
    public float shootingFrequency;
    public float reloadTimer;
    public Vector3 tempPos;
    public Quaternion tempRot;

    public void EnterBattle()
    {
        state = State.Battle;
    }

    /// <summary>
    /// Called from BossHealth.Die. The coroutine runs on the health component, so it stops if that
    /// component's GameObject is disabled or destroyed within the two seconds.
    /// </summary>
    public void EnterDead()
    {
        state = State.Dead;
        health.StartCoroutine(health.RestartGame());
    }

    public void EnterWaiting()
    {
        state = State.Waiting;
    }

    public void EnterNoPattern()
    {
        pattern = Pattern.NoPattern;
    }

    public void EnterPattern1()
    {
        pattern = Pattern.Pattern1;
    }

    public void EnterPattern2()
    {
        pattern = Pattern.Pattern2;
    }
    public void EnterPattern3()
    {
        pattern = Pattern.Pattern3;
    }

    public void Shoot()
    {
    }

    public void SpawnEnemies()
    {
    }
}
