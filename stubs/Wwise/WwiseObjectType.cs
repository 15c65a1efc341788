// Stand-in for the audio middleware's kinds of project objects that the picker shows.
namespace AK.Wwise
{
    public enum WwiseObjectType
    {
        None,
        Event,
        Soundbank,
        State,
        Switch,
        GameParameter,
        Trigger,
        AuxBus,
        AcousticTexture
    }
}
