// Host for 016's bubble shooter level: camera, managers, the player wired to input actions as the input package's
// Invoke Unity Events would, an enemy and the boss; plays a short run and prints what the scripts changed.
using System;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;

static class Program
{
    static void Main()
    {
        Host.EchoLogs = false;
        // In this build order BossLevel is index 2, the nextLevel given to the manager below.
        Host.SetBuildScenes("StartMenu", "Level1", "BossLevel", "Credits");
        new GameObject("StartMenu").AddComponent<StartMenu>().StartGame();
        Console.WriteLine("start menu: scene " + SceneManager.GetActiveScene().name);

        var cam = new GameObject("Main Camera").AddComponent<Camera>();
        cam.tag = "MainCamera";
        cam.transform.position = new Vector3(0, 0, -10);
        var cameras = new GameObject("CameraManager").AddComponent<CameraManager>();
        // ResetCamReference is called only after the camera exists and carries the MainCamera tag.
        cameras.ResetCamReference();
        var manager = new GameObject("GameManager").AddComponent<GameManager>();
        // An empty object is given as the player to respawn, so its copy shows up later as
        // PlayerPrefab(Clone).
        manager.player = new GameObject("PlayerPrefab");
        manager.respawnPosition = new[] { new GameObject("Respawn0").transform, new GameObject("Respawn1").transform };
        // Respawn1 sits at (-2, 0, 0) while Respawn0 stays at the origin, so the printed respawn
        // position tells which point was used.
        manager.respawnPosition[1].position = new Vector3(-2, 0, 0);
        manager.nextLevel = 2;

        var player = new GameObject("Player") { tag = "Player" };
        var movement = player.AddComponent<PlayerMovement>();
        var shooting = player.AddComponent<Shooting>();
        var health = player.AddComponent<PlayerHealth>();
        // 2 hp with 1 s of invulnerability: the second hit lands inside that second, and the 1.05
        // s step goes past it.
        health.hp = 2; health.iFrames = 1f;
        movement.analogDeadZone = 0.2f;
        movement.aim = shooting.aim = new GameObject("Aim").transform;
        // Aim is shared by movement and shooting and is parented to the player, so it rotates
        // along with the player.
        movement.aim.SetParent(player.transform);
        movement.bulletSpawnPoint = new GameObject("Muzzle").transform;
        movement.bulletSpawnPoint.SetParent(player.transform);
        // The muzzle is 0.5 units above the player's origin in local space, and the spawned
        // bubble's printed position can be checked against it.
        movement.bulletSpawnPoint.localPosition = new Vector3(0, 0.5f, 0);
        // The bullet template carries PlayerBullet from creation, and the print looks up its
        // instance by the (Clone) name that Unity gives copies.
        movement.bulletGO = new GameObject("Bubble", typeof(PlayerBullet));

        // Each callback subscribes to performed, so every Perform call below invokes it with the
        // value given.
        var move = new InputAction("Move"); move.performed += movement.Move;
        var aim = new InputAction("Aim"); aim.performed += shooting.Aim;
        var fire = new InputAction("Fire", InputActionType.Button); fire.performed += movement.Shoot;

        // Aim gets a screen point: first one high above, later one far to the right at height 540,
        // so the two printed rotations can be compared.
        aim.Perform(new Vector2(960, 1540));
        // The legacy axes and the Move value both point straight up.
        Input.SetAxis("Horizontal", 0); Input.SetAxis("Vertical", 1);
        move.Perform(new Vector2(0, 1));
        Console.WriteLine("stick up, aim above: dir " + movement.dir + ", aim direction " + movement.aimDirection + ", rotation z " + player.transform.eulerAngles.z);
        aim.Perform(new Vector2(1960, 540));
        move.Perform(new Vector2(0, 1));
        Console.WriteLine("aim right: rotation z " + player.transform.eulerAngles.z);
        fire.Perform(true);
        Console.WriteLine("fire: " + GameObject.Find("Bubble(Clone)").name + " spawned at " + GameObject.Find("Bubble(Clone)").transform.position);

        var enemy = new GameObject("Enemy").AddComponent<EnemyScript>();
        enemy.transform.position = new Vector3(4, 0, 0);
        // The enemy is 4 units to the player's right; its player reference is set before it chases
        // and turns, and the print shows the target and facing angle.
        enemy.SetPlayerReference();
        enemy.EnterChase();
        enemy.UpdateRotation();
        Console.WriteLine("enemy: target " + enemy.target.name + ", state " + enemy.state + ", facing angle " + enemy.angle);
        enemy.EnterAttack();
        Console.WriteLine("enemy: state " + enemy.state + ", gizmo " + enemy.gizmoColor);
        health.TakeDamage();
        Console.WriteLine("player hit: hp " + health.hp + ", state " + health.state);
        health.TakeDamage();
        Console.WriteLine("hit again while invulnerable: hp " + health.hp);
        Host.StepSeconds(1.05f);
        Console.WriteLine("1 s later: state " + health.state);
        var enemyHp = enemy.gameObject.AddComponent<EnemyHealth>();
        enemyHp.hp = 1;
        enemyHp.TakeDamage();
        // Unity's overloaded == reports a destroyed component as null, so true means the enemy
        // with 1 hp was removed.
        Console.WriteLine("enemy shot: destroyed = " + (enemy == null));

        // This third hit comes after the invulnerability has ended, with the player down to 1 hp.
        health.TakeDamage();
        Console.WriteLine("player hit at 1 hp: state " + health.state + ", active " + player.activeSelf + ", camera " + cameras.cameraMode);
        // Just over 2 s is stepped before looking up the respawned copy by its (Clone) name.
        Host.StepSeconds(2.05f);
        var respawned = GameObject.Find("PlayerPrefab(Clone)");
        Console.WriteLine("2 s later: respawned " + respawned.name + " at " + respawned.transform.position + ", camera " + cameras.cameraMode);

        var boss = new GameObject("Boss").AddComponent<Boss>();
        boss.health = boss.gameObject.AddComponent<BossHealth>();
        boss.health.boss = boss;
        boss.health.hp = 3;
        boss.EnterBattle();
        boss.EnterPattern2();
        // Battle and pattern 2 are entered first, then three hits match the boss's 3 hp.
        for (int i = 0; i < 3; i++) boss.health.TakeDamage();
        Console.WriteLine("boss hit 3 times: state " + boss.state + ", scene " + SceneManager.GetActiveScene().name);
        // The 2.05 s step before the second scene print gives any delayed load time to happen.
        Host.StepSeconds(2.05f);
        Console.WriteLine("2 s later: scene " + SceneManager.GetActiveScene().name);
    }
}
