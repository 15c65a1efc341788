/// <summary>
/// Game phases that FishingController switches between and other scripts check before acting on
/// input.
/// </summary>
public enum State
{
    Narrative,
    NarrativeActive,
    NarrativeEnd,
    Start,
    Walking,
    CanFish,
    CanShop,
    Fishing,
    FishOnLine,
    MiniGame,
    Shopping,
    FishCaught,
    DisplayFish,
    InShop,
    FishDex,
    FishDexCloseUp,
    Ending,

}
