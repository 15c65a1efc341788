/*
 * Scenario tests for a mask-themed action game. Each fact builds objects inactive with the Scene
 * helpers, sets their inspector fields by name, and activates them so their start-up runs. It then
 * drives frames, key presses or sent collision and trigger messages through Host and asserts on
 * the resulting state. The base constructor resets the world before every fact, so no state
 * carries between them.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class MaskGameTests : Scene
{
    /// <summary>
    /// Builds the tagged player with a Rigidbody and a BoxCollider, so sent contact and trigger
    /// messages have a player collider to pass. Both life components, Personaje and PlayerHealth,
    /// are added while the object is inactive and wake together on activation, which lets a fact
    /// check one hit against either counter.
    /// </summary>
    static GameObject Player(out Personaje personaje, out PlayerHealth health)
    {
        var go = Obj("Player", "Player");
        go.AddComponent<Rigidbody>();
        go.AddComponent<BoxCollider>();
        personaje = Add<Personaje>(go);
        health = Add<PlayerHealth>(go);
        go.SetActive(true);
        return go;
    }

    [Fact]
    public void PlayerMovesAlongTheInputOnTheGround()
    {
        var go = Obj("Player");
        var rb = go.AddComponent<Rigidbody>();
        go.AddComponent<Animator>();
        var move = Add<PlayerMovement2_5D>(go);
        go.SetActive(true);
        // An input of (0, 1) is expected to become a velocity of exactly (0, 0, 5) after one
        // frame. The input's second axis therefore maps to world z at a speed of 5, and the
        // Animator's IsMoving flag must follow it.
        move.SetMovement(new Vector2(0f, 1f));
        Host.Step();
        Assert.Equal(new Vector3(0f, 0f, 5f), rb.linearVelocity);
        Assert.True(go.GetComponent<Animator>().GetBool("IsMoving"));
    }

    [Fact]
    public void EnemyBeatenByTheAttackDiesAndScores()
    {
        var player = Obj("Player", "Player");
        var score = Add<PlayerScore>(player);
        // The attack only detects layer 8 through this mask, which is why each enemy below sets
        // go.layer = 8.
        Add<PlayerAttack>(player, "enemyLayer", (LayerMask)(1 << 8));
        player.SetActive(true);
        // Makes an enemy on layer 8 at a chosen z, so being ahead (+1.5) or behind (-1.5) the
        // player at the origin is the only difference between the two.
        EnemyHealth Enemy(float z)
        {
            var go = Obj("Enemy");
            go.layer = 8;
            go.transform.position = new Vector3(0f, 0f, z);
            go.AddComponent<BoxCollider>();
            var health = Add<EnemyHealth>(go);
            go.SetActive(true);
            return health;
        }
        var ahead = Enemy(1.5f);
        var behind = Enemy(-1.5f);
        // Three presses of one frame each must destroy the enemy ahead and leave the one behind at
        // 3 health, so the attack reaches forward only. A destroyed component compares equal to
        // null through Unity's overloaded ==, and the kill is worth 10 score.
        for (int i = 0; i < 3; i++) Press(KeyCode.Space);
        Assert.True(ahead == null);
        Assert.Equal(3, behind.CurrentHealth);
        Assert.Equal(10, score.Score);
    }

    [Fact]
    public void PlayerLosesMaskLifeAndFallsAtZero()
    {
        var player = Player(out var personaje, out _);
        // One frame runs before any damage so both components have started. After that, a default
        // hit takes life from 3 to 2, and two more reach 0, where the player is deactivated rather
        // than destroyed.
        Host.Step();
        personaje.RecibirDano();
        Assert.Equal(2, personaje.VidaActual);
        personaje.RecibirDano(2);
        Assert.False(player.activeSelf);
    }

    [Fact]
    public void PlayerFallingAtZeroShowsTheGameOverImage()
    {
        var image = Obj("GameOverImage").AddComponent<Image>();
        var player = Obj("Player", "Player");
        var personaje = Add<Personaje>(player);
        Add<AutoGameOver>(player, "gameOverImage", image);
        player.SetActive(true);
        // The image is built inactive and must still be hidden after the first frame. After the
        // fall it appears only once a further frame has run.
        Host.Step();
        Assert.False(image.gameObject.activeSelf);
        personaje.RecibirDano(3);
        Host.Step();
        Assert.True(image.gameObject.activeSelf);
    }

    [Fact]
    public void MeleeEnemyChasesThenHitsInReach()
    {
        var player = Player(out var personaje, out var health);
        var enemy = Obj("Melee");
        enemy.transform.position = new Vector3(3f, 0f, 0f);
        var rb = enemy.AddComponent<Rigidbody>();
        Add<EnemyMeleeAI>(enemy);
        enemy.SetActive(true);
        Host.Step();
        // With the enemy at x = 3 and the player at the origin, one frame must give a velocity of
        // -2 on x, which means chasing toward the player at speed 2. Moved within reach at x =
        // 0.5, it must land exactly one hit in 1.6 s, taking one point from both counters.
        Assert.Equal(-2f, rb.linearVelocity.x, 3);
        enemy.transform.position = new Vector3(0.5f, 0f, 0f);
        Host.StepSeconds(1.6f);
        Assert.Equal(2, health.currentHealth);
        Assert.Equal(2, personaje.VidaActual);
    }

    [Fact]
    public void RangedEnemyShootsFromItsPreferredDistance()
    {
        Player(out _, out var health);
        var prefab = Obj("Projectile");
        prefab.AddComponent<Rigidbody>();
        Add<EnemyProjectile>(prefab);
        prefab.SetActive(true);
        var enemy = Obj("Ranged");
        enemy.transform.position = new Vector3(0f, 0f, 4f);
        enemy.AddComponent<Rigidbody>();
        Add<EnemyRangedAI>(enemy, "projectilePrefab", prefab);
        enemy.SetActive(true);
        // After 2.1 s, exactly one projectile must exist besides the prefab, and Single fails on
        // none or several. From z = 4, the shot must fly at -6 on z toward the player, and a sent
        // collision with the player's collider costs one health.
        Host.StepSeconds(2.1f);
        var shot = Object.FindObjectsOfType<EnemyProjectile>().Single(p => p.gameObject != prefab);
        Assert.Equal(-6f, shot.GetComponent<Rigidbody>().linearVelocity.z, 3);
        Host.Send(shot.gameObject, "OnCollisionEnter", new Collision { collider = GameObject.Find("Player").GetComponent<Collider>() });
        Assert.Equal(2, health.currentHealth);
    }

    [Fact]
    public void TankHurtsOnContactOncePerCooldown()
    {
        var player = Player(out _, out var health);
        var tank = Obj("Tank");
        tank.AddComponent<Rigidbody>();
        Add<EnemyTankAI>(tank);
        tank.SetActive(true);
        Host.StepSeconds(1.6f);
        var touch = new Collision { collider = player.GetComponent<Collider>() };
        // Two stay contacts in the same instant must cost only one health point, from 3 to 2, so
        // the cooldown blocks the second.
        Host.Send(tank, "OnCollisionStay", touch);
        Host.Send(tank, "OnCollisionStay", touch);
        Assert.Equal(2, health.currentHealth);
    }

    [Fact]
    public void SpawnedMaskCarriesItsDataAndEquipsOnPickup()
    {
        var player = Player(out var personaje, out _);
        var data = ScriptableObject.CreateInstance<MascaraData>();
        data.name = "Hielo";
        var prefab = Obj("PowerUp");
        Add<PowerUpMascara>(prefab);
        prefab.SetActive(true);
        var point = Obj("Point");
        point.transform.position = new Vector3(2f, 0f, 2f);
        // The manager gets one spawn point at (2, 0, 2) and one mask data. After a frame, its
        // single spawned copy must stand on that point, and touching it must equip that very data
        // instance, since Assert.Same checks reference identity.
        var manager = Add<MascaraManager>(Obj("Manager"), "powerUpMascaraPrefab", prefab, "puntosDeSpawn", new[] { point.transform },
            "todasLasMascaras", new List<MascaraData> { data });
        manager.gameObject.SetActive(true);
        Host.Step();
        var spawned = Object.FindObjectsOfType<PowerUpMascara>().Single(p => p.gameObject != prefab);
        Assert.Equal(point.transform.position, spawned.transform.position);
        Host.Send(spawned.gameObject, "OnTriggerEnter", player.GetComponent<Collider>());
        Assert.Same(data, personaje.mascaraEquipada);
    }

    [Fact]
    public void PickingUpASpriteMaskDropsTheOldOneAndRestoresHealth()
    {
        var player = Player(out _, out var health);
        var equipped = Add<MaskEquipped>(player);
        equipped.currentMaskSprite = Sprite.Named("old");
        // Damage of 2 leaves health at 1, so the later value of 3 shows that the pickup restored
        // it.
        health.TakeDamage(2);
        var drop = Obj("Drop");
        drop.AddComponent<SpriteRenderer>();
        var pickup = Obj("Pickup");
        pickup.transform.position = new Vector3(1f, 0f, 1f);
        Add<PickupMascara>(pickup, "maskSprite", Sprite.Named("new"), "dropPrefab", drop);
        pickup.SetActive(true);
        Host.Send(pickup, "OnTriggerEnter", player.GetComponent<Collider>());
        // Unity destroys objects at the end of a frame, so a frame is stepped before the pickup is
        // checked for null. The dropped copy must carry the old sprite at the pickup's position
        // (1, 0, 1). The search includes inactive objects because the drop template was never
        // activated.
        Host.Step();
        Assert.Equal("new", equipped.currentMaskSprite.name);
        Assert.Equal(3, health.currentHealth);
        var dropped = Object.FindObjectsOfType<SpriteRenderer>(true).Single(r => r.gameObject != drop);
        Assert.Equal("old", dropped.sprite.name);
        Assert.Equal(new Vector3(1f, 0f, 1f), dropped.transform.position);
        Assert.True(pickup == null);
    }

    [Fact]
    public void MaskEffectsBurnSlowAndStunEnemies()
    {
        var go = Obj("Enemigo");
        go.AddComponent<Rigidbody2D>();
        var sprite = go.AddComponent<SpriteRenderer>();
        var enemigo = Add<Enemigo>(go);
        go.SetActive(true);
        Host.Step();
        enemigo.AplicarDPS(1f, TipoMascara.Fuego);
        // A slow of 0.5 halves the speed of 3 to 1.5. After 3.1 s the fire burn must have left
        // vidaActual at 2, and the slow must have expired back to 3. A stun then sets the flag and
        // tints the sprite yellow.
        enemigo.AplicarSlow(0.5f, 1f);
        Assert.Equal(1.5f, enemigo.VelocidadActual);
        Host.StepSeconds(3.1f);
        Assert.Equal(2, (int)Get(enemigo, "vidaActual"));
        Assert.Equal(3f, enemigo.VelocidadActual);
        enemigo.AplicarStun(1f);
        Assert.True(enemigo.EstaStunneado);
        Assert.Equal(Color.yellow, sprite.color);
    }

    [Fact]
    public void HealthSpentShowsGameOver()
    {
        var image = Obj("GameOverImage").AddComponent<Image>();
        // The image starts active, so the manager must hide it on the first frame. A single point
        // of damage against maxHealth 1 shows it again one frame later.
        image.gameObject.SetActive(true);
        var manager = Add<GameOverManager>(Obj("GameOverManager"), "gameOverImage", image);
        manager.gameObject.SetActive(true);
        var player = Obj("Player", "Player");
        var health = Add<PlayerHealth>(player, "maxHealth", 1);
        Add<PlayerDeathHandler>(player);
        player.SetActive(true);
        Host.Step();
        Assert.False(image.gameObject.activeSelf);
        health.TakeDamage(1);
        Host.Step();
        Assert.True(image.gameObject.activeSelf);
    }

    [Fact]
    public void MainMenuStartLoadsTheGameScene()
    {
        Host.SetBuildScenes("Menu", "Level1");
        var menu = Add<MainMenuManager>(Obj("Menu"));
        menu.gameObject.SetActive(true);
        Host.Step();
        menu.StartGame();
        // The scene change is expected within 0.6 s after StartGame, and Level1 is the second
        // build scene.
        Host.StepSeconds(0.6f);
        Assert.Equal("Level1", SceneManager.GetActiveScene().name);
    }

    [Fact]
    public void VictoryMaskShowsTheWinAndLoadsTheNextLevel()
    {
        Host.SetBuildScenes("Level1", "Level2");
        var text = Obj("VictoryText").AddComponent<Text>();
        Add<GameManager>(Obj("GameManager"), "textoVictoria", text).gameObject.SetActive(true);
        var player = Player(out var personaje, out _);
        var mask = Obj("VictoryMask");
        mask.AddComponent<MeshRenderer>();
        mask.AddComponent<BoxCollider>();
        Add<MascaraVictoria>(mask);
        mask.SetActive(true);
        // The text and the named victory mask are expected right after the trigger message, with
        // no frame in between. The next build scene, Level2, loads within 3.1 s.
        Host.Send(mask, "OnTriggerEnter", player.GetComponent<Collider>());
        Assert.Equal("¡HAS GANADO!", text.text);
        Assert.True(text.gameObject.activeSelf);
        Assert.Equal("Máscara de la Victoria", personaje.mascaraEquipada.nombreMascara);
        Host.StepSeconds(3.1f);
        Assert.Equal("Level2", SceneManager.GetActiveScene().name);
    }
}
