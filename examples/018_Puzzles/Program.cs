/*
 * Runs five small scenes one after another, each starting with Host.Reset. Each scene builds its
 * objects inactive through Obj, fills their fields by name through Add, and activates them only
 * afterwards, so the games' start-up code finds its fields already set. Input is supplied through
 * Input.SetKey, SetMouseButton or trigger messages sent with Host.Send. Frames are advanced with
 * Host.Step or StepSeconds, and every result is printed from the games' own fields.
 */
using System;
using System.Reflection;
using Puzzles;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

// Does the host's part for the games of the 018 game assembly: builds what each scene would hold, sets input, steps
// frames through the engine stand-in and prints what the games' own code did.
static class Program
{
    static void Main()
    {
        Host.EchoLogs = false;
        MaskGame();
        EscapeRoom();
        Fishing();
        LightPlatformer();
        Runner();
    }

    static void MaskGame()
    {
        Host.Reset();
        var player = Obj("Player", "Player");
        player.AddComponent<Rigidbody>();
        var collider = player.AddComponent<BoxCollider>();
        var personaje = Add<Personaje>(player);
        Add<PlayerHealth>(player);
        var enemy = Obj("Enemy");
        // The enemy is placed 0.5 units from the player, so the melee AI starts right next to its
        // target.
        enemy.transform.position = new Vector3(0.5f, 0, 0);
        enemy.AddComponent<Rigidbody>();
        Add<EnemyMeleeAI>(enemy);
        var prefab = Obj("PowerUpMascara");
        Add<PowerUpMascara>(prefab);
        var fuego = ScriptableObject.CreateInstance<MascaraData>();
        fuego.name = "MascaraFuego";
        fuego.tipoMascara = TipoMascara.Fuego;
        var spawn = Obj("Spawn");
        // Add takes field names and values in pairs; with one spawn point and one mask in the
        // list, a pickup can appear in only one place and give only one mask.
        var manager = Add<MascaraManager>(Obj("MascaraManager"), "powerUpMascaraPrefab", prefab,
            "puntosDeSpawn", new[] { spawn.transform }, "todasLasMascaras", new System.Collections.Generic.List<MascaraData> { fuego });
        // All objects are activated together, after wiring, so no script wakes up with an empty
        // field.
        foreach (var go in new[] { player, enemy, prefab, spawn, manager.gameObject }) go.SetActive(true);

        Host.StepSeconds(2f);
        Console.WriteLine($"[mask game] melee enemy hit the player: life {personaje.VidaActual}/{personaje.VidaMax}, health {player.GetComponent<PlayerHealth>().currentHealth}");
        // The prefab itself also carries PowerUpMascara, so it is excluded in order to find the
        // spawned copy.
        var mask = Array.Find(UnityEngine.Object.FindObjectsOfType<PowerUpMascara>(), p => p.gameObject != prefab);
        // Sends OnTriggerEnter with the player's collider, as a physics overlap would.
        Host.Send(mask.gameObject, "OnTriggerEnter", collider);
        Console.WriteLine($"[mask game] mask spawned and picked up: equipped {personaje.mascaraEquipada.name}, life {personaje.VidaActual}");
    }

    static void EscapeRoom()
    {
        Host.Reset();
        var sfx = Obj("Sfx").AddComponent<AudioSource>();
        Add<AudioManager>(Obj("AudioManager"), "sfxSource", sfx, "ahaClip", AudioClip.Create("aha", 1, 1, 44100, false));
        var display = Obj("Display").AddComponent<TextMeshPro>();
        display.text = "";
        var buttons = new KeypadButtons[10];
        // Each key gets its digit in the number field; keys 1 to 4 are pressed below, in the order
        // of the code 1234.
        for (int i = 0; i < 10; i++) buttons[i] = Add<KeypadButtons>(Obj("Key" + i), "number", i);
        var keypad = Add<Keypad>(Obj("Keypad"), "code", "1234", "numberText", display, "buttons", buttons);
        var renderer = Obj("SafeSprite").AddComponent<SpriteRenderer>();
        // FindObjectsOfType(true) includes inactive objects, so everything built so far is
        // switched on before the Safe is added.
        foreach (var t in UnityEngine.Object.FindObjectsOfType<Transform>(true)) t.gameObject.SetActive(true);
        var safe = Add<Safe>(Obj("Safe"), "keypad", keypad, "spriteRenderer", renderer, "closed", Sprite.Named("closed"),
            "open", Sprite.Named("open"), "keypadGroup", Obj("KeypadGroup"), "puzzlePiece", Obj("Piece"), "battery", Obj("Battery"));
        safe.gameObject.SetActive(true);

        foreach (var digit in new[] { 1, 2, 3, 4 }) buttons[digit].Interact();
        Console.WriteLine($"[escape room] keypad shows {display.text}; the safe is {renderer.sprite.name}, sounds played {AudioSource.OneShots.Count} (three misses, then aha)");
    }

    static void Fishing()
    {
        Host.Reset();
        var c = Obj("FishingController").AddComponent<FishingController>();
        // Every public GameObject field gets a new object, and every public Component field gets a
        // new object with that component type, so no field of those types is left null.
        foreach (var f in typeof(FishingController).GetFields(BindingFlags.Public | BindingFlags.Instance))
        {
            if (f.FieldType == typeof(GameObject)) f.SetValue(c, Obj(f.Name));
            else if (typeof(Component).IsAssignableFrom(f.FieldType)) f.SetValue(c, Obj(f.Name).AddComponent(f.FieldType));
        }
        // These four fields also get a TextMeshPro; fishName's text is read back through it at the
        // end.
        foreach (var name in new[] { "description", "timer", "fishName", "fishDescription" }) ((GameObject)typeof(FishingController).GetField(name).GetValue(c)).AddComponent<TextMeshPro>();
        c.fisherman.AddComponent<Animator>();
        c.speed = 3;
        foreach (var t in UnityEngine.Object.FindObjectsOfType<Transform>(true)) t.gameObject.SetActive(true);

        // Seven seconds pass before the intro line count and the state are printed.
        Host.StepSeconds(7f);
        Console.WriteLine($"[fishing] intro story told ({c.data.openingText.Count} lines), state {c.state}");
        Press(KeyCode.F);
        // Frames run until the state reaches FishOnLine, capped at 500 so the loop ends even if
        // the state never gets there.
        for (int i = 0; i < 500 && c.state != State.FishOnLine; i++) Host.Step();
        // Frames then run until the arrow's x lies between 2.8 and 4, also capped at 500, before E
        // is pressed.
        for (int i = 0; i < 500 && !(c.arrow.transform.position.x > 2.8f && c.arrow.transform.position.x < 4f); i++) Host.Step();
        Press(KeyCode.E);
        Console.WriteLine($"[fishing] {c.fishName.GetComponent<TextMeshPro>().text} money {c.money}, catalogue {string.Join(",", c.collectedFish)}");
    }

    static void LightPlatformer()
    {
        Host.Reset();
        var fill = Obj("HealthFill").AddComponent<Image>();
        Add<HealthUI>(Obj("HealthUI"), "healthBar", fill);
        var player = Obj("Player", "Player");
        var health = Add<PlayerHealth>(player);
        var panel = Obj("DialoguePanel");
        var text = Obj("DialogueText").AddComponent<TextMeshProUGUI>();
        Add<DialogueUI>(Obj("DialogueUI"), "panel", panel, "dialogueText", text);
        var zone = Add<DialogueZone>(Obj("Zone"), "dialogueText", "The light grows stronger.");
        // Everything except the dialogue panel is switched on, so the print can show whether the
        // zone opened it.
        foreach (var t in UnityEngine.Object.FindObjectsOfType<Transform>(true)) if (t.gameObject != panel) t.gameObject.SetActive(true);

        // One second is stepped after the hit before health and the bar are printed, with the fill
        // shown to two decimals.
        health.TakeDamage(1);
        Host.StepSeconds(1f);
        Console.WriteLine($"[light platformer] hit: health {health.CurrentHealth}/{health.maxHealth}, bar {fill.fillAmount:0.00}");
        // A BoxCollider2D added to the player is sent as the collider entering the zone.
        Host.Send(zone.gameObject, "OnTriggerEnter2D", player.AddComponent<BoxCollider2D>());
        Console.WriteLine($"[light platformer] dialogue zone: panel shown {panel.activeSelf}, \"{text.text}\"");
    }

    static void Runner()
    {
        Host.Reset();
        var manager = Add<GameManager>(Obj("GameManager"));
        var ball = Add<playercontroler>(Obj("Ball"), "movespeed", 2f);
        manager.gameObject.SetActive(true);
        ball.gameObject.SetActive(true);
        // The mouse button is held for exactly one frame and then released, which makes a single
        // click.
        Input.SetMouseButton(0, true);
        Host.Step();
        Input.SetMouseButton(0, false);
        Host.StepSeconds(1f);
        Console.WriteLine($"[zigzag runner] started {GameManager.instance.isgamestarted}, ball at {ball.transform.position}");
        // The ball is moved to y = -3 and one frame is stepped, so the print shows whether the
        // manager still reports the game as started.
        ball.transform.position = new Vector3(0, -3, 0);
        Host.Step();
        Console.WriteLine($"[zigzag runner] fell off: started {GameManager.instance.isgamestarted}");
    }

    /// <summary>
    /// The object starts inactive so that components added later don't run before their fields are
    /// set; the tag is set only when one is given.
    /// </summary>
    static GameObject Obj(string name, string tag = null)
    {
        var go = new GameObject(name);
        go.SetActive(false);
        if (tag != null) go.tag = tag;
        return go;
    }

    /// <summary>
    /// The field list alternates name and value, so Add&lt;T&gt;(go, "a", 1, "b", 2) sets a to 1
    /// and b to 2; every name must exist on T, and the list must have an even length.
    /// </summary>
    static T Add<T>(GameObject go, params object[] fields) where T : Component
    {
        var c = go.AddComponent<T>();
        for (int i = 0; i < fields.Length; i += 2)
            typeof(T).GetField((string)fields[i], BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).SetValue(c, fields[i + 1]);
        return c;
    }

    /// <summary>
    /// The key is held down for one stepped frame and then released.
    /// </summary>
    static void Press(KeyCode key)
    {
        Input.SetKey(key, true);
        Host.Step();
        Input.SetKey(key, false);
    }
}
