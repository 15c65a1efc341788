using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class GameTests
{
    readonly GameManager manager;
    readonly CameraManager cameras;

    public GameTests()
    {
        Host.Reset();
        Host.EchoLogs = false;
        Host.SetBuildScenes("Start", "Level1", "Level2");
        SceneManager.LoadScene(1);
        var cam = new GameObject("Main Camera").AddComponent<Camera>();
        cam.tag = "MainCamera";
        cam.transform.position = new Vector3(0, 0, -10);
        cameras = new GameObject("CameraManager").AddComponent<CameraManager>();
        manager = new GameObject("GameManager").AddComponent<GameManager>();
        manager.respawnPosition = new[] { new GameObject("R0").transform, new GameObject("R1").transform };
        manager.respawnPosition[1].position = new Vector3(3, 4, 0);
        manager.nextLevel = 2;
    }

    [Fact]
    public void MovesAimsAndShoots()
    {
        var player = new GameObject("Player").AddComponent<PlayerMovement>();
        player.analogDeadZone = 0.2f;
        player.aim = new GameObject("Aim").transform;
        player.aim.SetParent(player.transform);
        player.bulletSpawnPoint = new GameObject("Spawn").transform;
        player.bulletSpawnPoint.position = new Vector3(0, 1, 0);
        player.bulletGO = new GameObject("Bullet", typeof(PlayerBullet));
        var shooting = player.gameObject.AddComponent<Shooting>();
        shooting.aim = player.aim;
        var move = new InputAction("Move"); move.performed += player.Move;
        var look = new InputAction("Aim"); look.performed += shooting.Aim;
        var fire = new InputAction("Fire", InputActionType.Button); fire.performed += player.Shoot;

        look.Perform(new Vector2(1060, 540));
        Assert.Equal(new Vector3(1060, 540, 0), player.aim.localPosition);
        Input.SetAxis("Horizontal", 1);
        move.Perform(new Vector2(1, 0));
        Assert.Equal(new Vector2(1, 0), player.dir);
        Assert.Equal(-90f, player.transform.eulerAngles.z - 360f, 3);
        move.Perform(new Vector2(0.1f, 0.1f));
        Assert.Equal(Vector2.zero, player.dir);

        fire.Perform(false);
        Assert.Null(GameObject.Find("Bullet(Clone)"));
        fire.Perform(true);
        Assert.Equal(new Vector3(0, 1, 0), GameObject.Find("Bullet(Clone)").transform.position);
    }

    [Fact]
    public void HitGivesBriefInvulnerabilityThenDeathRespawns()
    {
        manager.player = new GameObject("PlayerPrefab");
        var health = new GameObject("Player").AddComponent<PlayerHealth>();
        health.hp = 2;
        health.iFrames = 0.5f;

        health.TakeDamage();
        Assert.Equal(PlayerHealth.State.IFrames, health.state);
        health.TakeDamage();
        Assert.Equal(1, health.hp);
        Host.StepSeconds(0.52f);
        Assert.Equal(PlayerHealth.State.Vulnerable, health.state);

        health.TakeDamage();
        Assert.Equal(PlayerHealth.State.Dead, health.state);
        Assert.False(health.gameObject.activeSelf);
        Assert.Equal(CameraManager.CameraMode.Static, cameras.cameraMode);
        Host.StepSeconds(2.02f);
        Assert.Equal(new Vector3(3, 4, 0), GameObject.Find("PlayerPrefab(Clone)").transform.position);
        Assert.Equal(CameraManager.CameraMode.Follow, cameras.cameraMode);
    }

    [Fact]
    public void EnemyChasesTurnsToPlayerAttacksAndDies()
    {
        var target = new GameObject("Hero") { tag = "Player" };
        target.transform.position = new Vector3(0, 5, 0);
        var enemy = new GameObject("Enemy").AddComponent<EnemyScript>();
        enemy.transform.position = new Vector3(5, 5, 0);
        enemy.SetPlayerReference();
        enemy.EnterChase();
        enemy.UpdateRotation();
        Assert.Same(target, enemy.target);
        Assert.Equal(EnemyScript.State.Chase, enemy.state);
        Assert.Equal(-90f, enemy.angle, 3);
        Assert.Equal(90f, enemy.transform.eulerAngles.z, 3);
        enemy.EnterAttack();
        Assert.Equal(Color.magenta, enemy.gizmoColor);

        var hp = enemy.gameObject.AddComponent<EnemyHealth>();
        hp.hp = 2;
        hp.TakeDamage();
        Assert.True(enemy != null);
        hp.TakeDamage();
        Assert.True(enemy == null);
    }

    [Fact]
    public void BeatenBossLoadsNextLevel()
    {
        var boss = new GameObject("Boss").AddComponent<Boss>();
        boss.health = boss.gameObject.AddComponent<BossHealth>();
        boss.health.boss = boss;
        boss.health.hp = 1;
        boss.EnterBattle();

        boss.health.TakeDamage();
        Assert.Equal(Boss.State.Dead, boss.state);
        Host.StepSeconds(1.9f);
        Assert.Equal("Level1", SceneManager.GetActiveScene().name);
        Host.StepSeconds(0.12f);
        Assert.Equal("Level2", SceneManager.GetActiveScene().name);
    }
}
