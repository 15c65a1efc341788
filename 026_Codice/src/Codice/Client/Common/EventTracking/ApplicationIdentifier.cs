/*
 * Lists the applications that event tracking can name. Each one is stored as a short with a fixed
 * number from 0 to 30.
 */
namespace Codice.Client.Common.EventTracking
{
    /// <summary>
    /// The numbers are set explicitly. Renumbering an existing member would change what numbers
    /// that were already recorded decode to.
    /// </summary>
    public enum ApplicationIdentifier : short
    {
        /// <summary>
        /// Zero is the default of an unset short, so an uninitialized value reads as Unknown.
        /// </summary>
        Unknown = 0,
        Server = 1,
        Plastic = 2,
        Gluon = 3,
        VisualStudioPackage = 4,
        ShellExtension = 5,
        UnityExe = 6,
        Eclipse = 7,
        Rider = 8,
        IntelliJ = 9,
        Crucible = 10,
        Bamboo = 11,
        TeamCity = 12,
        Polarion = 13,
        Maven = 14,
        GoCD = 15,
        Fmod = 16,
        CmShell = 17,
        Cm = 18,
        Unreal = 19,
        PriveTix = 20,
        Plasticfs = 21,
        UnityAssetStorePlugin = 22,
        PlasticCrossPlatform = 23,
        GluonCrossPlatform = 24,
        CloudDrive = 25,
        UnrealEditor = 26,
        Wwise = 27,
        VisualStudioCode = 28,
        Blender = 29,
        VisualStudioStandaloneExtension = 30,
    }
}
