using System.Collections.Generic;
using DefaultNamespace;
using DefaultNamespace.Animations;
using Interection.Draggables;
using Interection.Interectables;
using Puzzles;
using Puzzles.Rooms;
using TMPro;
using UnityEngine;
using Xunit;

public class EscapeRoomTests : Scene
{
    /// <summary>
    /// Shared by every test and compared by reference in OneShots; one sample at 44100 Hz gives a
    /// length of about 23 microseconds.
    /// </summary>
    static readonly AudioClip Aha = AudioClip.Create("aha", 1, 1, 44100, false);
    static readonly AudioClip NotAha = AudioClip.Create("notAha", 1, 1, 44100, false);

    /// <summary>
    /// Builds the effects and background sources and an AudioManager wired to both clips; the
    /// manager is activated only after its four fields are set, and the background source is handed
    /// back through bg for tests that check it.
    /// </summary>
    static AudioSource Audio(out AudioSource bg)
    {
        var sfx = Obj("Sfx").AddComponent<AudioSource>();
        bg = Obj("Bg").AddComponent<AudioSource>();
        Add<AudioManager>(Obj("AudioManager"), "sfxSource", sfx, "bgSource", bg, "ahaClip", Aha, "notAhaClip", NotAha).gameObject.SetActive(true);
        return sfx;
    }

    /// <summary>
    /// An active object for components that only need to exist and be enabled, such as text or
    /// sprite renderers.
    /// </summary>
    static GameObject Active(string name)
    {
        var go = Obj(name);
        go.SetActive(true);
        return go;
    }

    /// <summary>
    /// Activates the component's object after Add has set its fields and returns the component, so
    /// building, waking and keeping it fit in one expression.
    /// </summary>
    static T Wake<T>(T c) where T : Component
    {
        c.gameObject.SetActive(true);
        return c;
    }

    /// <summary>The camera, cursor and InputManager that take the player's clicks and drags.</summary>
    static void Pointer()
    {
        // The camera must come first, since Mouse maps world points to screen points through
        // Camera.main.
        MainCamera();
        Wake(Add<CursorManager>(Obj("CursorManager")));
        Wake(Add<InputManager>(Obj("InputManager")));
    }

    /// <summary>
    /// Three frames: press at from, hold while the pointer is at to, release at to, so the press is
    /// seen at the start point before the pointer moves.
    /// </summary>
    static void Drag(Vector2 from, Vector2 to)
    {
        Mouse(from, true);
        Mouse(to, true);
        Mouse(to, false);
    }

    [Fact]
    public void KeypadKeepsTheLastDigitsAndTheRightCodeOpensTheSafe()
    {
        // Built so the key sounds reach AudioSource.OneShots, which the last assertion reads.
        Audio(out _);
        var display = Active("Display").AddComponent<TextMeshPro>();
        display.text = "";
        var keys = new KeypadButtons[10];
        // Key i gets number i, so keys[d] enters digit d.
        for (int i = 0; i < 10; i++) keys[i] = Wake(Add<KeypadButtons>(Obj("Key" + i), "number", i));
        var keypad = Wake(Add<Keypad>(Obj("Keypad"), "code", "2345", "numberText", display, "buttons", keys));
        var sprite = Active("Safe").AddComponent<SpriteRenderer>();
        var battery = Obj("Battery");
        Wake(Add<Safe>(Obj("SafeLogic"), "keypad", keypad, "spriteRenderer", sprite, "closed", Sprite.Named("closed"),
            "open", Sprite.Named("open"), "keypadGroup", Obj("Group"), "puzzlePiece", Obj("Piece"), "battery", battery));
        // Entering 1, 2, 3, 4 leaves a wrong code; the following 5 is expected to keep only the
        // last four digits, 2345, which equals the code.
        foreach (var d in new[] { 1, 2, 3, 4 }) keys[d].Interact();
        Assert.Equal("closed", sprite.sprite.name);
        keys[5].Interact();
        Assert.Equal("2345", display.text);
        Assert.Equal("open", sprite.sprite.name);
        Assert.True(battery.activeSelf);
        // Each of the first four presses is expected to record notAha and the matching fifth press
        // aha, in that order.
        Assert.Equal(new[] { NotAha, NotAha, NotAha, NotAha, Aha }, AudioSource.OneShots);
    }

    [Fact]
    public void LettersWrapAndTheSolutionSolvesOnce()
    {
        var texts = new[] { Active("L0").AddComponent<TextMeshPro>(), Active("L1").AddComponent<TextMeshPro>() };
        var up1 = Wake(Add<LettersPuzzleButton>(Obj("Up1"), "index", 1, "isUp", true));
        var down0 = Wake(Add<LettersPuzzleButton>(Obj("Down0"), "index", 0, "isUp", false));
        var puzzle = Wake(Add<LettersPuzzle>(Obj("Letters"), "solution", "zb", "buttons", new[] { up1, down0 }, "texts", texts));
        int solved = 0;
        puzzle.OnSolved += () => solved++;
        // One down press on index 0 gives za, so the up button on index 1 moves its letter from a
        // to b.
        down0.Interact();
        Assert.Equal("za", puzzle.GetCurrentCombination());
        Assert.False(puzzle.IsSolved);
        // The first up press makes zb and solves the puzzle; the second is expected to change
        // nothing, so the letter stays b and OnSolved fires once.
        up1.Interact();
        up1.Interact();
        Assert.True(puzzle.IsSolved);
        Assert.Equal("b", texts[1].text);
        Assert.Equal(1, solved);
    }

    [Fact]
    public void TearingEveryCalendarPageFreesTheElderMask()
    {
        var rooms = Wake(Add<RoomManager>(Obj("RoomManager"), "rooms", new List<RoomBase>(), "roomAudios", new List<AudioScriptable>()));
        // Left inactive: tearing the last page is what should show it.
        var elderMask = Add<MaskDraggable>(Obj("ElderMask"), "roomState", RoomState.ElderHoodRoom);
        var masks = Wake(Add<MasksManager>(Obj("Masks"), "masks", new[] { elderMask }));
        Pointer();
        var page = Obj("Page");
        page.AddComponent<BoxCollider2D>();
        // The collider is added before the draggable, and the page is activated only after both,
        // so the draggable wakes with its renderer set.
        Add<PaperDraggable>(page, "spriteRenderer", page.AddComponent<SpriteRenderer>());
        page.SetActive(true);
        var nudge = Wake(Add<RotationNudgeTween>(Obj("Nudge"), "target", Active("CalendarBody").transform));
        var calendarSprite = Active("CalendarSprite").AddComponent<SpriteRenderer>();
        var baby = Sprite.Named("baby");
        Wake(Add<Calendar>(Obj("Calendar"), "calendarPairs", new[] { new CalendarPair { roomState = RoomState.BabyRoom, sprite = baby } },
            "roomManager", rooms, "calendarPapers", new List<GameObject> { page }, "calendarRenderer", calendarSprite,
            "masksManager", masks, "tearablePapersGroup", Obj("Papers"), "nudgeTween", nudge));
        // Only a BabyRoom pair is given, and its sprite is expected on the renderer as soon as the
        // calendar wakes.
        Assert.Same(baby, calendarSprite.sprite);
        // A 2-unit drag is expected not to tear the page, so the mask stays hidden; the 8-unit
        // drag below is expected to tear it and show the mask.
        Drag(Vector2.zero, new Vector2(2f, 0f));
        Assert.False(elderMask.gameObject.activeSelf);
        Drag(Vector2.zero, new Vector2(8f, 0f));
        Assert.True(elderMask.gameObject.activeSelf);
    }

    [Fact]
    public void KeyUnlocksThePadlockOnEveryDoor()
    {
        var padlock = Obj("Padlock");
        Add<Padlock>(padlock, "spriteRenderer", padlock.AddComponent<SpriteRenderer>(), "highlight", Active("Highlight").AddComponent<SpriteRenderer>());
        padlock.SetActive(true);
        var door = Wake(Add<Door>(Obj("Door"), "locks", new[] { padlock.GetComponent<Padlock>() }));
        var key = Wake(Add<KeyInteractable>(Obj("Key"), "lockIndex", 0));
        key.Interact();
        // 1.5 s is 75 frames of 0.02 s; partway through, the padlock's scale is expected to lie
        // strictly between 1.1 and 1.4.
        Host.StepSeconds(1.5f);
        Assert.True(padlock.transform.localScale.x > 1.1f && padlock.transform.localScale.x < 1.4f);
        // After 3.5 s in all, the animation is expected to have ended at scale 1.5 with the sprite
        // fully transparent.
        Host.StepSeconds(2f);
        Assert.Equal(1.5f, padlock.transform.localScale.x, 3);
        Assert.Equal(0f, padlock.GetComponent<SpriteRenderer>().color.a, 3);
        Assert.Equal(Vector3.zero, door.transform.localPosition);
        // key == null uses the engine's object equality, which is true for a destroyed object, so
        // this checks that the key was destroyed.
        Assert.True(key == null);
    }

    [Fact]
    public void FirstDoorClickShowsTheLocksAndTheTeenMask()
    {
        Audio(out _);
        Pointer();
        var doorGo = Obj("Door");
        doorGo.AddComponent<BoxCollider2D>();
        var door = Wake(Add<Door>(doorGo, "locks", new Padlock[0]));
        var teenMask = Add<MaskDraggable>(Obj("TeenMask"), "roomState", RoomState.TeenHoodRoom);
        var masks = Wake(Add<MasksManager>(Obj("Masks"), "masks", new[] { teenMask }));
        var intro = AudioClip.Create("intro", 1, 1, 44100, false);
        Wake(Add<BabyRoom>(Obj("BabyRoom"), "door", door, "masksManager", masks, "introClip", intro, "holder", Active("Holder")));
        // One frame runs every pending Start before the door is checked.
        Host.Step();
        Assert.True(door.CanInteract);
        // The door and its collider sit at the origin, so both clicks land on it; the intro clip
        // is expected to be the only one-shot recorded.
        Click(Vector2.zero);
        Click(Vector2.zero);
        Assert.False(door.CanInteract);
        Assert.True(teenMask.gameObject.activeSelf);
        Assert.Equal(new[] { intro }, AudioSource.OneShots);
    }

    [Fact]
    public void KeyDroppedOnTheChestOpensIt()
    {
        Pointer();
        var spot = Active("Lock").AddComponent<ItemSpot>();
        var chest = Active("Chest").AddComponent<SpriteRenderer>();
        var mask = Obj("Mask");
        Wake(Add<TreasureBoxPanel>(Obj("Treasure"), "spriteRenderer", chest, "openChest", Sprite.Named("open"), "mask", mask, "key", Obj("OldKey"), "spot", spot));
        var key = Obj("ChestKey");
        key.AddComponent<BoxCollider2D>();
        Add<ItemDraggable>(key, "itemSpotGameObject", spot.gameObject);
        key.transform.position = new Vector3(5f, 0f, 0f);
        key.SetActive(true);
        // Dropped 3 units from the lock at the origin, the key is expected to snap back to x = 5
        // and leave the chest shut; dropped at x = 0.5 it is expected to be used and to open the
        // chest.
        Drag(new Vector2(5f, 0f), new Vector2(3f, 0f));
        Assert.Equal(new Vector3(5f, 0f, 0f), key.transform.position);
        Assert.False(mask.activeSelf);
        Drag(new Vector2(5f, 0f), new Vector2(0.5f, 0f));
        Assert.False(key.activeSelf);
        Assert.Equal("open", chest.sprite.name);
        Assert.True(mask.activeSelf);
    }

    [Fact]
    public void PickedUpItemGoesToTheFirstFreeInventorySpot()
    {
        var full = Active("Spot0").AddComponent<InventorySpot>();
        // Giving Spot0 an item marks it full, so the first free spot is Spot1.
        full.currentDraggableItem = Obj("Held").AddComponent<ItemDraggable>();
        var free = Active("Spot1").AddComponent<InventorySpot>();
        free.transform.position = new Vector3(4f, -3f, 0f);
        Wake(Add<InventoryManager>(Obj("Inventory"), "spots", new[] { full, free }));
        var item = Obj("InventoryItem");
        item.AddComponent<BoxCollider2D>();
        // Obj leaves the prefab item inactive; picking up is what should activate and place it.
        Add<ItemDraggable>(item, "itemSpotGameObject", Obj("Target"));
        var world = Wake(Add<InventoryItemInteractable>(Obj("WorldItem"), "inventoryItemPrefab", item));
        world.Interact();
        Assert.False(world.gameObject.activeSelf);
        Assert.True(item.activeSelf);
        Assert.Same(free.transform, item.transform.parent);
        Assert.Equal(free.transform.position, item.transform.position);
        Assert.False(free.IsEmpty());
    }

    [Fact]
    public void PickupStaysInTheWorldWhenEveryInventorySpotIsFull()
    {
        var full = Active("Spot0").AddComponent<InventorySpot>();
        full.currentDraggableItem = Obj("Held").AddComponent<ItemDraggable>();
        Wake(Add<InventoryManager>(Obj("Inventory"), "spots", new[] { full }));
        var item = Obj("InventoryItem");
        item.AddComponent<BoxCollider2D>();
        Add<ItemDraggable>(item, "itemSpotGameObject", Obj("Target"));
        var world = Wake(Add<InventoryItemInteractable>(Obj("WorldItem"), "inventoryItemPrefab", item));
        // With no free spot the pickup is expected to leave the world item shown and the inventory
        // item still inactive.
        world.Interact();
        Assert.True(world.gameObject.activeSelf);
        Assert.False(item.activeSelf);
    }

    [Fact]
    public void InventoryItemUsedOnItsTargetFreesItsSpot()
    {
        Pointer();
        var spot = Active("Spot").AddComponent<InventorySpot>();
        spot.transform.position = new Vector3(5f, 0f, 0f);
        Wake(Add<InventoryManager>(Obj("Inventory"), "spots", new[] { spot }));
        var target = Active("Lock").AddComponent<ItemSpot>();
        var item = Obj("InventoryItem");
        item.AddComponent<BoxCollider2D>();
        Add<ItemDraggable>(item, "itemSpotGameObject", target.gameObject);
        Wake(Add<InventoryItemInteractable>(Obj("WorldItem"), "inventoryItemPrefab", item)).Interact();
        // Interact has placed the item at the spot, x = 5, so the drag starts there and ends on
        // the target at the origin.
        Drag(new Vector2(5f, 0f), Vector2.zero);
        Assert.False(item.activeSelf);
        Assert.True(spot.IsEmpty());
    }

    [Fact]
    public void InventoryItemDroppedBetweenSpotsGoesIntoTheNearestEmptyOne()
    {
        InventorySpot Spot(float x)
        {
            var go = Obj("Spot");
            go.transform.position = new Vector3(x, 0f, 0f);
            go.AddComponent<BoxCollider2D>();
            return Wake(go.AddComponent<InventorySpot>());
        }
        Pointer();
        // From the drop point x = 0 the full spot is 0.3 away and the free one 0.8, so the nearest
        // empty spot is the farther one.
        var full = Spot(0.3f);
        full.currentDraggableItem = Obj("Held").AddComponent<ItemDraggable>();
        var free = Spot(-0.8f);
        var item = Obj("Item");
        item.transform.position = new Vector3(5f, 0f, 0f);
        var drag = Wake(Add<InventoryItemDraggable>(item));
        Drag(new Vector2(5f, 0f), Vector2.zero);
        Assert.Same(free.transform, item.transform.parent);
        Assert.Equal(free.transform.position, item.transform.position);
        Assert.Same(drag, free.currentItem);
    }

    [Fact]
    public void ElderToTeenWithNoTransitionAudioShowsTeen()
    {
        Audio(out _);
        var elder = Add<ElderRoom>(Obj("ElderRoom"), "holder", Obj("ElderHolder"));
        var teen = Add<TeenRoom>(Obj("TeenRoom"), "holder", Obj("TeenHolder"));
        var toElder = ScriptableObject.CreateInstance<AudioScriptable>();
        // The only transition audio is for Married to Elder, so the Elder to Teen change below has
        // no entry that matches it.
        toElder.RoomTransition = new RoomTransition { From = RoomState.MarriedRoom, To = RoomState.ElderHoodRoom };
        var manager = Wake(Add<RoomManager>(Obj("RoomManager"), "rooms", new List<RoomBase> { elder, teen },
            "roomAudios", new List<AudioScriptable> { toElder }));
        manager.CurrentRoomState = RoomState.ElderHoodRoom;
        manager.CurrentRoomState = RoomState.TeenHoodRoom;
        Assert.False(elder.Holder.activeSelf);
        Assert.True(teen.Holder.activeSelf);
    }

    [Fact]
    public void MaskOnTheFaceMovesToItsRoom()
    {
        // bg is the background source whose clip and play count are checked at the end.
        Audio(out var bg);
        Pointer();
        var baby = Add<BabyRoom>(Obj("BabyRoom"), "holder", Active("BabyHolder"), "door", Wake(Add<Door>(Obj("Door"), "locks", new Padlock[0])));
        var teen = Add<TeenRoom>(Obj("TeenRoom"), "holder", Obj("TeenHolder"));
        var music = AudioClip.Create("teen", 1, 1, 44100, false);
        var audio = ScriptableObject.CreateInstance<AudioScriptable>();
        audio.RoomTransition = new RoomTransition { From = RoomState.BabyRoom, To = RoomState.BachelorRoom };
        audio.BgAudioClip = music;
        audio.AudioDuaration = 1f;
        var face = Active("Face").AddComponent<FaceSnapPoint>();
        var manager = Wake(Add<RoomManager>(Obj("RoomManager"), "rooms", new List<RoomBase> { baby, teen },
            "roomAudios", new List<AudioScriptable> { audio }, "FacePoint", face));
        var maskGo = Obj("TeenMask");
        maskGo.AddComponent<BoxCollider2D>();
        var mask = Add<MaskDraggable>(maskGo, "roomState", RoomState.TeenHoodRoom);
        maskGo.transform.position = new Vector3(3f, 0f, 0f);
        maskGo.SetActive(true);
        // Dropped at x = 0.5, near the face at the origin, the teen mask is expected to snap to
        // the face and switch the room to TeenHood.
        Drag(new Vector2(3f, 0f), new Vector2(0.5f, 0f));
        Assert.Equal(RoomState.TeenHoodRoom, manager.CurrentRoomState);
        Assert.Same(mask, face.currentMaskDraggable);
        Assert.False(baby.Holder.activeSelf);
        Assert.True(teen.Holder.activeSelf);
        // 1.1 s is 55 frames, just past the 1 s AudioDuaration set above; by then the background
        // source is expected to hold the new clip and to have been played once.
        Host.StepSeconds(1.1f);
        Assert.Same(music, bg.clip);
        Assert.Equal(1, bg.PlayCount);
    }
}
