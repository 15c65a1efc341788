/*
 * Scenario tests for a 2D platformer built around light and masks. They cover health with hazards
 * and healing, dialogue zones, interactable pickups, light upgrades, a stamina bar, and the pause
 * and menu scene flow. Each fact wires UI parts to the player or scene through inspector fields
 * set by name, then checks values after frames, sent messages or direct calls.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using TMPro;
using Xunit;

public class PlatformerTests : Scene
{
    static GameObject Player(out PlayerHealth health)
    {
        var go = Obj("Player", "Player");
        go.AddComponent<BoxCollider2D>();
        health = Add<PlayerHealth>(go);
        go.SetActive(true);
        return go;
    }

    [Fact]
    public void HazardHurtsOncePerCooldownAndTheBarFollows()
    {
        var bar = Obj("Bar").AddComponent<Image>();
        bar.fillAmount = 1f;
        Add<HealthUI>(Obj("HealthUI"), "healthBar", bar).gameObject.SetActive(true);
        var player = Player(out var health);
        int deaths = 0;
        // The static death event is counted to show it is raised once when health reaches zero.
        PlayerHealth.OnPlayerDied += () => deaths++;
        var spikes = Add<DamageOnTouch>(Obj("Spikes"));
        spikes.gameObject.SetActive(true);
        Host.StepSeconds(1.1f);
        // Enter and stay in the same instant must cost only one point, from 3 to 2. After 2 s the
        // bar shows 2/3. Healing 5 is capped at 3, and damage of 3 then raises the death event
        // once.
        Host.Send(spikes.gameObject, "OnTriggerEnter2D", player.GetComponent<Collider2D>());
        Host.Send(spikes.gameObject, "OnTriggerStay2D", player.GetComponent<Collider2D>());
        Assert.Equal(2, health.CurrentHealth);
        Host.StepSeconds(2f);
        Assert.Equal(2f / 3f, bar.fillAmount, 2);
        health.Heal(5);
        Assert.Equal(3, health.CurrentHealth);
        health.TakeDamage(3);
        Assert.Equal(1, deaths);
    }

    [Fact]
    public void DialogueZoneSpeaksOnceAndHidesWhenLeft()
    {
        var panel = Obj("Panel");
        var text = Obj("Text").AddComponent<TextMeshProUGUI>();
        Add<DialogueUI>(Obj("DialogueUI"), "panel", panel, "dialogueText", text).gameObject.SetActive(true);
        var zone = Add<DialogueZone>(Obj("Zone"), "dialogueText", "Follow the light.");
        zone.gameObject.SetActive(true);
        var player = Player(out _).GetComponent<Collider2D>();
        Host.Send(zone.gameObject, "OnTriggerEnter2D", player);
        Assert.True(panel.activeSelf);
        Assert.Equal("Follow the light.", text.text);
        Host.Send(zone.gameObject, "OnTriggerExit2D", player);
        // After leaving, entering again must not reopen the panel, so the zone speaks only once.
        Host.Send(zone.gameObject, "OnTriggerEnter2D", player);
        Assert.False(panel.activeSelf);
    }

    [Fact]
    public void PickupInReachIsTakenOnceWithTheKeyThenFloatsAwayAndGoes()
    {
        Add<PlayerInteraction>(Player(out _), "interactableLayer", (LayerMask)(1 << 9));
        var go = Obj("Gem");
        go.layer = 9;
        go.transform.position = new Vector3(1f, 0f, 0f);
        var col = go.AddComponent<BoxCollider2D>();
        Add<CollectiblePickup>(go);
        go.SetActive(true);
        Press(KeyCode.E);
        // The second press must not collect again: the collider is already disabled, and the log
        // holds exactly one collection. Within 0.1 s the gem rises and shrinks, and it is gone by
        // 0.4 s.
        Press(KeyCode.E);
        Assert.False(col.enabled);
        Host.StepSeconds(0.1f);
        Assert.True(go.transform.position.y > 0f && go.transform.localScale.x < 1f);
        Host.StepSeconds(0.3f);
        Assert.True(go == null);
        Assert.Single(Host.Logs, l => l.Contains("Collected item worth 1"));
    }

    [Fact]
    public void LightUpgradesGrowTheLightAndShowMaskPieces()
    {
        var pieces = new[] { Obj("Piece0"), Obj("Piece1"), Obj("Piece2") };
        var player = Obj("Player");
        player.SetActive(true);
        var light = Add<PlayerLightAnimator>(Obj("Light"), "player", player.transform);
        light.gameObject.SetActive(true);
        Add<LightLevelUI>(Obj("LightUI"), "maskPieces", pieces).gameObject.SetActive(true);
        // At the start only the first piece shows. Three upgrades must leave light level 2 with
        // the third piece showing, and after 3 s the light's scale lies between 1.5 and 1.7.
        Host.Step();
        Assert.True(pieces[0].activeSelf);
        Assert.False(pieces[1].activeSelf);
        foreach (var i in new[] { 1, 2, 3 })
        {
            var orb = Add<LightUpgradePickup>(Obj("Orb" + i));
            orb.gameObject.SetActive(true);
            orb.Interact();
        }
        Assert.Equal(2, light.GetCurrentLightLevel());
        Assert.True(pieces[2].activeSelf);
        Host.StepSeconds(3f);
        Assert.InRange(light.transform.localScale.x, 1.5f, 1.7f);
    }

    [Fact]
    public void StaminaBarEasesToThePlayersStamina()
    {
        var player = Add<PlayerMovement>(Obj("Player"));
        Set(player, "currentStamina", 2.5f);
        var bar = Obj("Stamina").AddComponent<Image>();
        bar.fillAmount = 1f;
        Add<StaminaUI>(Obj("StaminaUI"), "player", player, "staminaBar", bar).gameObject.SetActive(true);
        // A stamina of 2.5 draws the bar toward half. After 0.1 s it is between 0.5 and 1, and
        // after about 3 s it settles at 0.5.
        Host.StepSeconds(0.1f);
        Assert.True(bar.fillAmount < 1f && bar.fillAmount > 0.5f);
        Host.StepSeconds(3f);
        Assert.Equal(0.5f, bar.fillAmount, 2);
    }

    [Fact]
    public void PauseMenuResumesRestartsAndLeavesForTheMenu()
    {
        Host.SetBuildScenes("MainMenu", "Game");
        SceneManager.LoadScene("Game");
        var pause = Obj("Pause");
        pause.SetActive(true);
        var ui = Add<UIManager>(Obj("UI"), "pausePanel", pause);
        // Each scene change is checked right after the call, with no frame stepped. Resume hides
        // the panel and restores a time scale of 1. Restart sets the restart flag and reloads
        // Game, MainMenu clears the flag, and the menu's start loads Game again.
        Time.timeScale = 0f;
        ui.Resume();
        Assert.False(pause.activeSelf);
        Assert.Equal(1f, Time.timeScale);
        ui.Restart();
        Assert.True(GameState.IsRestart);
        Assert.Equal("Game", SceneManager.GetActiveScene().name);
        ui.MainMenu();
        Assert.False(GameState.IsRestart);
        Assert.Equal("MainMenu", SceneManager.GetActiveScene().name);
        Obj("Menu").AddComponent<MainMenuUI>().StartGame();
        Assert.Equal("Game", SceneManager.GetActiveScene().name);
    }
}
