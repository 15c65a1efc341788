/*
 * Declares string lookups between user or group names and their IDs, including the local user's.
 */
namespace Codice.CM.SEIDInfo
{
    public interface ISEIDInfo
    {
        string GetLocalUserName();
        string GetUserNameFromID(string userID);
        string GetLocalUserID();
        string GetUserIDFromName(string name);
        string GetGroupIDFromName(string name);
    }
}
