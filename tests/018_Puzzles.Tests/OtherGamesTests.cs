/*
 * Scenario tests for several small unrelated games and demos: a delegation vote, a shrinking 2D
 * player, a click-steered runner, a road-crossing frog, glove haptics, a snake, a save and load
 * demo, info panels and a swipe gesture. Every fact composes objects with the Scene helpers, then
 * drives frames, mouse and key input or sent messages, and asserts on the resulting state.
 */
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Valve.VR.InteractionSystem;
using Xunit;

public class OtherGamesTests : Scene
{
    /// <summary>
    /// Creates an object, adds T with name and value field pairs while it is inactive, then
    /// activates it. Because Add reuses an existing component, Active&lt;Transform&gt; simply
    /// yields a plain active object.
    /// </summary>
    static T Active<T>(string name, params object[] fields) where T : Component
    {
        var c = Add<T>(Obj(name), fields);
        c.gameObject.SetActive(true);
        return c;
    }

    [Fact]
    public void DelegationsGatherBehindTheGuruWhoseVoteCarriesThem()
    {
        var a = Active<VoterScript>("A", "voterID", 0);
        var b = Active<VoterScript>("B", "voterID", 1);
        var c = Active<VoterScript>("C", "voterID", 2);
        Host.Step();
        // C delegates to B, and B to A. A then casts with power 3, its own vote plus two
        // delegators, and C resolves its guru through B to A and adopts A's vote. Once B
        // withdraws, A's power falls back to 1, because C's weight only reached A through B.
        c.GiveDelegation(1, new[] { b });
        b.GiveDelegation(1, new[] { a });
        a.CastVote(out int vote, out int power);
        Assert.Equal(3, power);
        Assert.Same(a, Get(c, "guru"));
        Assert.Equal(vote, (int)Get(c, "vote"));
        b.RemoveDelegation();
        a.CastVote(out _, out power);
        Assert.Equal(1, power);
    }

    [Fact]
    public void VoterWhomEveryoneOutshinesDelegatesInsteadOfRunningOffTheList()
    {
        var a = Active<VoterScript>("A", "voterID", 0, "delegationChance", 100f);
        var b = Active<VoterScript>("B", "voterID", 1);
        Host.Step();
        // Competence is made equal, and B is placed into A's private network by reflection, so B
        // is the only candidate A can turn to. With a delegation chance of 100, A is expected to
        // delegate to B, even though the list also contains A itself.
        a.percievedCompetence = b.percievedCompetence = 1.0;
        ((System.Collections.Generic.Dictionary<int, VoterScript>)Get(a, "localNetwork")).Add(1, b);
        a.GuruOrDelegator(new[] { b, a });
        Assert.False(a.IsGuru());
        Assert.Same(b, Get(a, "guru"));
    }

    [Fact]
    public void PlayerShrinksUntilAPowerupShieldsIt()
    {
        var player = Obj("Player", "Player");
        player.AddComponent<Rigidbody2D>();
        player.AddComponent<BoxCollider2D>();
        Add<Player>(player);
        player.SetActive(true);
        Active<Evolver>("Evolver", "playerrr", player);
        Host.StepSeconds(1f);
        // From the default scale of 1, one second with the Evolver shrinks the player to about
        // 0.93. After the powerup the shield is shown and the scale stays at 0.93 for a further
        // second.
        Assert.Equal(0.93f, player.transform.localScale.x, 2);
        var shield = Obj("Shield");
        Host.Send(Active<Powerup>("Powerup", "playerShield", shield).gameObject, "OnTriggerEnter2D", player.GetComponent<Collider2D>());
        Host.StepSeconds(1f);
        Assert.True(shield.activeSelf);
        Assert.Equal(0.93f, player.transform.localScale.x, 2);
    }

    [Fact]
    public void AfterOneEvolveACycleWithoutEvolvingLosesTheGame()
    {
        var player = Obj("Player", "Player");
        player.AddComponent<Rigidbody2D>();
        player.AddComponent<BoxCollider2D>();
        Add<Player>(player);
        player.SetActive(true);
        var loseUi = Obj("LoseUI");
        var canvas = Obj("Canvas");
        canvas.AddComponent<Canvas>();
        Add<gamelose>(canvas, "GameLoseUI", loseUi);
        canvas.SetActive(true);
        var evolver = Active<Evolver>("Evolver", "playerrr", player);
        // One evolve trigger after 15 s, followed by 23 s without another, must show the lose UI
        // and destroy the player.
        Host.StepSeconds(15f);
        Host.Send(evolver.gameObject, "OnTriggerEnter2D", player.GetComponent<Collider2D>());
        Host.StepSeconds(23f);
        Assert.True(loseUi.activeSelf);
        Assert.True(player == null);
    }

    [Fact]
    public void RunnerStartsOnClickTurnsOnClickAndEndsWhenItFalls()
    {
        var manager = Active<GameManager>("GameManager");
        var ball = Active<playercontroler>("Ball", "movespeed", 1f);
        var last = Active<Transform>("LastPlatform");
        Active<platformspawner>("Spawner", "platform", Obj("Platform"), "lastplatform", last);
        Host.StepSeconds(0.5f);
        Assert.Equal(Vector3.zero, ball.transform.position);
        // For 0.5 s before any click, the ball stays at the origin. The first click starts the
        // game and moves it along +z, more than 0.9 in one second at movespeed 1. The second click
        // turns it onto +x with z unchanged to one decimal.
        Input.SetMouseButton(0, true);
        Host.Step();
        Input.SetMouseButton(0, false);
        Host.StepSeconds(1f);
        Assert.True(manager.isgamestarted);
        float z = ball.transform.position.z;
        Assert.True(z > 0.9f);
        Input.SetMouseButton(0, true);
        Host.Step();
        Input.SetMouseButton(0, false);
        Host.StepSeconds(1f);
        Assert.True(ball.transform.position.x > 0.9f);
        Assert.Equal(z, ball.transform.position.z, 1);
        // Dropping the ball to y = -3 must end the game within one frame.
        ball.transform.position = new Vector3(0f, -3f, 0f);
        Host.Step();
        Assert.False(manager.isgamestarted);
        // Instantiated copies are named after their source with "(Clone)", so this prefix selects
        // the spawned platforms and skips the template. Zip pairs each position with the next, and
        // every gap must be 2.
        var platforms = Object.FindObjectsOfType<Transform>(true).Where(t => t.name.StartsWith("Platform(")).Select(t => t.position).ToList();
        Assert.True(platforms.Count >= 10);
        Assert.All(platforms.Zip(platforms.Skip(1), (p, q) => (q - p).magnitude), d => Assert.Equal(2f, d, 3));
    }

    [Fact]
    public void FrogScoresAcrossTheRoadAndComesBackAtTheStartAfterACar()
    {
        var frog = Obj("Frog");
        frog.transform.position = new Vector3(0f, -2f, 0f);
        var texts = new[] { "Punkte", "Leben", "Info" }.Select(n => Obj(n).AddComponent<Text>()).ToArray();
        Add<Frosch>(frog, "punkteAnzeige", texts[0], "lebenAnzeige", texts[1], "infoAnzeige", texts[2]);
        frog.SetActive(true);
        // From y = -2, six presses of Up must leave the frog at y = 3 with one point. A trigger
        // from an object tagged Fahrzeug costs a life, leaving 2, and hides the frog. Within 1.1 s
        // it returns at its start position.
        for (int i = 0; i < 6; i++) Press(KeyCode.UpArrow);
        Assert.Equal(3f, frog.transform.position.y);
        Assert.Equal("Punkte: 1", texts[0].text);
        var car = Obj("Car", "Fahrzeug").AddComponent<BoxCollider2D>();
        Host.Send(frog, "OnTriggerEnter2D", car);
        Assert.Equal("Leben: 2", texts[1].text);
        Assert.False(frog.activeSelf);
        Host.StepSeconds(1.1f);
        Assert.True(frog.activeSelf);
        Assert.Equal(new Vector3(0f, -2f, 0f), frog.transform.position);
    }

    [Fact]
    public void GloveFingertipTouchingAMaterialPulsesOnceThenOnStroke()
    {
        var handGo = Obj("Hand");
        var skeleton = handGo.AddComponent<HandSkeleton>();
        var hand = Add<Hand>(handGo, "skeleton", skeleton);
        Add<Dravavik_Haptics>(handGo, "layerMask", (LayerMask)(-1));
        // Bone 5 is placed at z = 1, so it meets the cube's collider around z = 1.5. The layer
        // mask of -1 covers all layers.
        skeleton.bonePositions[5] = new Vector3(0f, 0f, 1f);
        handGo.SetActive(true);
        var cube = Obj("Cube");
        cube.transform.position = new Vector3(0f, 0f, 1.5f);
        cube.AddComponent<BoxCollider>();
        Add<Dravavik_Haptic_Material>(cube);
        cube.SetActive(true);
        Host.Step(3);
        cube.transform.position += new Vector3(0.03f, 0f, 0f);
        Host.Step();
        // Exactly two pulses are expected in order: one from the first touch, and one from the
        // stroke after the cube slid 0.03 along x.
        Assert.Equal(new[] { new Vector3(10000f, 0f, 6f), new Vector3(10000f, 0f, 54f) }, hand.Pulses);
    }

    [Fact]
    public void SnakeEatsThePreyWhichMovesAwayAndDropsATailSegment()
    {
        var head = Obj("Kopf");
        head.AddComponent<Rigidbody>();
        var segments = Enumerable.Range(1, 10).Select(i => Obj("Segment" + i)).ToArray();
        foreach (var s in segments) { s.AddComponent<HingeJoint>(); s.SetActive(true); }
        var kopf = Add<Kopf>(head, "punkteAnzeige", Obj("Punkte").AddComponent<TextMeshProUGUI>(), "zeitAnzeige", Obj("Zeit").AddComponent<TextMeshProUGUI>());
        head.SetActive(true);
        Host.Step();
        var prey = Obj("Beute", "Beute").AddComponent<BoxCollider>();
        // Eating the prey must score one point and move the prey at least 3 units from the origin.
        // It must also destroy the last of the ten segments and remove the hinge from the segment
        // that is now last.
        Host.Send(head, "OnTriggerEnter", prey);
        Host.Step();
        Assert.Equal("Punkte: 1", kopf.punkteAnzeige.text);
        Assert.True(prey.transform.position.magnitude >= 3f);
        Assert.True(segments[9] == null);
        Assert.True(segments[8].GetComponent<HingeJoint>() == null);
    }

    [Fact]
    public void CourseDemoSavesAndLoadsItsValues()
    {
        var outs = Enumerable.Range(1, 4).Select(i => Obj("Out" + i).AddComponent<TextMeshProUGUI>()).ToArray();
        var kurs = Add<Kurs>(Obj("Kurs"), "ausgabe1", outs[0], "ausgabe2", outs[1], "ausgabe3", outs[2], "ausgabe4", outs[3]);
        // Loading after a save must fill all four outputs with the shown values. Loading without a
        // save reports the bool as False, and pressing U spins the cube about y.
        kurs.LadenNachSpeicherung();
        Assert.Equal(new[] { "int-Variable: 5", "float-Variable: -2.8", "string-Variable: Hallo Welt", "bool-Variable: True" }, outs.Select(o => o.text));
        kurs.LadenOhneSpeicherung();
        Assert.Equal("bool-Variable: False", outs[3].text);
        var cube = Obj("Cube");
        var rb = cube.AddComponent<Rigidbody>();
        Add<Cube>(cube);
        cube.SetActive(true);
        Press(KeyCode.U);
        Assert.True(rb.angularVelocity.y > 0f);
    }

    [Fact]
    public void InfoPanelsFadeWithTheSliderAndTheTrayToggles()
    {
        var quad = Obj("Quad").AddComponent<MeshRenderer>();
        var slider = Obj("Slider").AddComponent<Slider>();
        slider.value = 0.5f;
        Active<OpacityController>("Opacity", "targetQuads", new Renderer[] { quad }, "opacitySlider", slider);
        var tray = Obj("Tray");
        var animator = tray.AddComponent<Animator>();
        var toggle = Active<TrayToggle>("TrayToggle", "trayPanel", tray);
        Host.Step();
        Assert.Equal(0.5f, quad.material.color.a);
        slider.value = 0.2f;
        // The new alpha is expected without stepping a frame, so the opacity must follow the
        // slider as soon as its value changes. ToggleTray sets IsVisible.
        Assert.Equal(0.2f, quad.material.color.a);
        toggle.ToggleTray();
        Assert.True(animator.GetBool("IsVisible"));
    }

    [Fact]
    public void ClickOnAQuadOpensItsInfoPanelAndAClickBesideClosesIt()
    {
        MainCamera();
        var quad = Obj("Quad", "Quad");
        quad.transform.position = new Vector3(1f, 0f, 0f);
        // The collider is 1 × 1 and flat in z at x = 1, so the click at x = 1.2 through the camera
        // at z = -10 lands on it.
        quad.AddComponent<BoxCollider>().size = new Vector3(1f, 1f, 0f);
        Add<QuadInfo>(quad, "displayText", "Gills");
        quad.SetActive(true);
        var panel = Active<Transform>("Panel");
        Active<TextMeshProUGUI>("Text").transform.SetParent(panel);
        Active<QuadClickHandler>("Clicks", "infoPanelPrefab", panel.gameObject);
        Click(new Vector2(1.2f, 0f));
        // The copy is told apart from the template because its text is not parented to the
        // template panel. Its parent must sit within 0.001 of (1.205, 0.005, 0), and a click
        // beside the quad at x = -3 must destroy it.
        var shown = Object.FindObjectsOfType<TextMeshProUGUI>().Single(t => t.transform.parent != panel);
        Assert.Equal("Gills", shown.text);
        Assert.True((shown.transform.parent.position - new Vector3(1.205f, 0.005f, 0f)).magnitude < 1e-3f);
        Click(new Vector2(-3f, 0f));
        Assert.True(shown == null);
    }

    [Fact]
    public void SwipeDownPullsTheObjectAndReleaseLetsItGoBack()
    {
        var target = Active<DGN_Object>("Object");
        var pull = Active<DGN_Pull>("Pull");
        int right = 0;
        // Both events get fresh instances so that a listener can be attached to the right swipe.
        pull._SwipeRight = new UnityEngine.Events.UnityEvent();
        pull._SwipeLeft = new UnityEngine.Events.UnityEvent();
        pull._SwipeRight.AddListener(() => right++);
        Input.mousePosition = new Vector3(Screen.width * 0.2f, Screen.height * 0.6f, 0f);
        Input.SetMouseButton(0, true);
        Host.Step();
        // The drag goes right and down on screen, from (0.2, 0.6) to (0.7, 0.2) of the screen
        // size. This must pull the object below -0.5 in local y. On release it fires one right
        // swipe, and within one second the object is back at zero.
        Input.mousePosition = new Vector3(Screen.width * 0.7f, Screen.height * 0.2f, 0f);
        Host.Step();
        Assert.True(target.transform.localPosition.y < -0.5f);
        Input.SetMouseButton(0, false);
        Host.Step();
        Assert.Equal(1, right);
        Host.StepSeconds(1f);
        Assert.Equal(Vector3.zero, target.transform.localPosition);
    }
}
