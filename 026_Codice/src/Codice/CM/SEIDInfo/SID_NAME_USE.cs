/*
 * Lists account kinds with explicit values one to nine, so the enum's default value zero matches
 * no member.
 */
namespace Codice.CM.SEIDInfo
{
    public enum SID_NAME_USE
    {
        SidTypeUser = 1,
        SidTypeGroup = 2,
        SidTypeDomain = 3,
        SidTypeAlias = 4,
        SidTypeWellKnownGroup = 5,
        SidTypeDeletedAccount = 6,
        SidTypeInvalid = 7,
        SidTypeUnknown = 8,
        SidTypeComputer = 9,
    }
}
