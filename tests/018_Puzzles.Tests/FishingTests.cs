using System.Linq;
using System.Reflection;
using TMPro;
using UnityEngine;
using Xunit;

public class FishingTests : Scene
{
    /// <summary>
    /// Fills every public GameObject or Component field of the controller with a fresh object via
    /// reflection, so new fields of those kinds are wired automatically. Text and Animator
    /// components are then added where the controller reads them.
    /// </summary>
    static FishingController Game(State state)
    {
        var c = Obj("FishingController").AddComponent<FishingController>();
        foreach (var f in typeof(FishingController).GetFields(BindingFlags.Public | BindingFlags.Instance))
        {
            if (f.FieldType == typeof(GameObject)) f.SetValue(c, Obj(f.Name));
            else if (typeof(Component).IsAssignableFrom(f.FieldType)) f.SetValue(c, Obj(f.Name).AddComponent(f.FieldType));
        }
        foreach (var go in new[] { c.description, c.timer, c.fishName, c.fishDescription }) go.AddComponent<TextMeshPro>();
        c.fisherman.AddComponent<Animator>();
        c.state = state;
        // Everything is activated last, inactive objects included, so the controller starts with
        // all fields set and the requested state already in place.
        foreach (var t in Object.FindObjectsOfType<Transform>(true)) t.gameObject.SetActive(true);
        Host.Step();
        return c;
    }

    static string Text(GameObject go) => go.GetComponent<TextMeshPro>().text;

    /// <summary>
    /// These values come from the bundled game data. Rod prices are 0, 50 and 200, and there are 9
    /// fish and 11 opening lines.
    /// </summary>
    [Fact]
    public void GameDataIsReadFromItsJson()
    {
        var c = Game(State.Walking);
        Assert.Equal(new[] { 0, 50, 200 }, c.data.rods.Select(r => r.price));
        Assert.Equal(9, c.data.fish.Count);
        Assert.Equal("Man Fish", c.data.fish[7].name);
        Assert.Equal(11, c.data.openingText.Count);
    }

    [Fact]
    public void IntroStoryShowsEachLineThenLetsTheFishingStart()
    {
        var c = Game(State.Narrative);
        Assert.Equal(State.NarrativeActive, c.state);
        Assert.Equal(c.data.openingText[0], c.speechText.text);
        Host.StepSeconds(0.75f);
        Assert.Equal(c.data.openingText[1], c.speechText.text);
        Host.StepSeconds(5f);
        Assert.Equal(State.Start, c.state);
        Assert.Equal("Press F to start fishing", Text(c.description));
    }

    /// <summary>
    /// GetRandomFish is private and reached by name through reflection, so renaming it breaks this
    /// test. The basic rod (index 0) must only ever yield level-1 fish, while the best rod (index
    /// 2) must reach level 3 within 60 rolls.
    /// </summary>
    [Fact]
    public void RodOnlyRollsFishOfItsLevelOrBelow()
    {
        var c = Game(State.Walking);
        var roll = typeof(FishingController).GetMethod("GetRandomFish", BindingFlags.NonPublic | BindingFlags.Instance);
        var basic = Enumerable.Range(0, 60).Select(_ => (Fish)roll.Invoke(c, null)).ToList();
        Assert.All(basic, f => Assert.Equal(1, f.level));
        c.currentRodIndex = 2;
        var best = Enumerable.Range(0, 60).Select(_ => ((Fish)roll.Invoke(c, null)).level).Distinct();
        Assert.Contains(3, best);
    }

    /// <summary>
    /// F casts. A bite arrives within 5.1 s. With the arrow at x = 3, which is inside the catch
    /// zone, E lands the fish. Starting from zero money, the balance then equals the fish's sell
    /// price.
    /// </summary>
    [Fact]
    public void CastingBringsABiteAndTheArrowInTheZoneCatches()
    {
        var c = Game(State.Start);
        Press(KeyCode.F);
        Assert.Equal(State.Fishing, c.state);
        Host.StepSeconds(5.1f);
        Assert.Equal(State.FishOnLine, c.state);
        c.arrow.transform.position = new Vector3(3f, 0f, 0f);
        Press(KeyCode.E);
        Assert.Equal(State.FishCaught, c.state);
        Assert.Equal(c.currentFish.sell, c.money);
        Assert.Equal(new[] { c.currentFish.id }, c.collectedFish);
        Assert.Equal("You got a " + c.currentFish.name + "!", Text(c.fishName));
    }

    /// <summary>
    /// x = 1 is outside the catch zone, so pressing E there loses the fish. Setting fishTime to 0.5
    /// and waiting 0.6 s shows that running out of time also loses it. Neither loss pays anything.
    /// </summary>
    [Fact]
    public void PressingOutsideTheZoneOrWaitingTooLongLosesTheFish()
    {
        var c = Game(State.Walking);
        c.SetState(State.FishOnLine);
        c.arrow.transform.position = new Vector3(1f, 0f, 0f);
        Set(c, "fishTime", 5f);
        Press(KeyCode.E);
        Assert.Equal(State.Walking, c.state);
        Assert.StartsWith("You Lost The Fish!", Text(c.description));
        c.SetState(State.FishOnLine);
        Set(c, "fishTime", 0.5f);
        Host.StepSeconds(0.6f);
        Assert.Equal(State.Walking, c.state);
        Assert.Equal(0, c.money);
    }

    /// <summary>
    /// Standing at x = −4 puts the fisherman in the shop. The next rod, index 1, costs 50. At 40
    /// the purchase is refused. At 60 it goes through, leaving 10, and the offer moves on to the
    /// 200 rod.
    /// </summary>
    [Fact]
    public void ShopSellsTheNextRodOnlyForItsPrice()
    {
        var c = Game(State.Walking);
        c.fisherman.transform.position = new Vector3(-4f, 0f, 0f);
        Host.Step();
        Assert.Equal(State.CanShop, c.state);
        c.AddMoney(40);
        Press(KeyCode.F);
        Assert.Equal(0, c.currentRodIndex);
        c.AddMoney(20);
        Press(KeyCode.F);
        Assert.Equal(1, c.currentRodIndex);
        Assert.Equal(10, c.money);
        Assert.Equal("10", c.moneyUI.text);
        Host.Step();
        Assert.Equal("The next rod, Bestest Rod. Cost: 200 come back when you have the money!", Text(c.description));
    }

    /// <summary>
    /// Pages hold four fish. The first page shows ids 1–4 and the next page 5–8. Clicking a fish
    /// not yet caught shows only the "not caught" text and stays in the catalogue.
    /// </summary>
    [Fact]
    public void CatalogueShowsFourFishAPageAndOnlyCaughtOnesUpClose()
    {
        var c = Game(State.Walking);
        var slots = Enumerable.Range(1, 4).Select(i =>
        {
            var slot = Obj("Fish " + i).AddComponent<PrefabFishDisplay>();
            slot.text = Obj("Name").AddComponent<TextMeshPro>();
            slot.fishImage = Obj("Image").AddComponent<SpriteRenderer>();
            slot.FishDexText = Obj("DexText").AddComponent<TextMeshPro>();
            slot.gameObject.SetActive(true);
            return slot;
        }).ToArray();
        var dex = Obj("FishDex").AddComponent<FishDexScript>();
        dex.fishingController = c.gameObject;
        dex.fishDexText = Obj("FishDexText");
        dex.fishDexText.AddComponent<TextMeshPro>();
        var next = Obj("Next Page").AddComponent<FishDexPageChange>();
        next.fishingController = c.gameObject;
        dex.gameObject.SetActive(true);
        next.gameObject.SetActive(true);
        Host.Send(dex.gameObject, "OnMouseDown");
        Host.Step();
        Assert.Equal(State.FishDex, c.state);
        Assert.Equal(new[] { 1, 2, 3, 4 }, slots.Select(s => s.fish.id));
        Host.Send(next.gameObject, "OnMouseDown");
        Host.Step();
        Assert.Equal(new[] { 5, 6, 7, 8 }, slots.Select(s => s.fish.id));
        Host.Send(slots[0].gameObject, "OnMouseDown");
        Assert.Equal("You have not caught this slippery fish.", slots[0].FishDexText.text);
        Assert.Equal(State.FishDex, c.state);
    }

    /// <summary>
    /// With the last rod (index 2) and 2000 money at the shop, F buys the secret. This spends all
    /// 2000 and shows the ending line.
    /// </summary>
    [Fact]
    public void BuyingTheSecretEndsTheGame()
    {
        var c = Game(State.Walking);
        c.fisherman.transform.position = new Vector3(-4f, 0f, 0f);
        c.currentRodIndex = 2;
        c.AddMoney(2000);
        Host.Step();
        Assert.Equal("Press F to buy the secret. Cost: 2000", Text(c.description));
        Press(KeyCode.F);
        Host.Step();
        Assert.Equal(0, c.money);
        Assert.Equal("I'm the fish that killed your family.", Text(c.description));
    }
}
