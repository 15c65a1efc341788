/*
 * Maps between user or group names and their IDs, all as strings, for the local user or for a
 * named user.
 */
namespace Codice.Client.Common
{
  public interface ISeidUtils
  {
    string GetLocalUserName();

    string GetUserNameFromID(string ID);

    string GetLocalUserID();

    string GetUserIDFromName(string username);

    string GetLocalUserGroup();

    string GetUserGroupFromName(string username);

    string GetLocalUserGroupID();

    string GetUserGroupIDFromName(string username);
  }
}
