#if UNITY_EDITOR_OSX || UNITY_EDITOR_LINUX || UNITY_EDITOR_WIN
using System;
using System.Security.Principal;
using System.Security.Cryptography;





namespace Codice.CM.SEIDInfo
{
    public class UnixSEIDInfo : ISEIDInfo
    {
        public string GetLocalUserName()
        {
            try
            {
                Mono.Unix.UnixUserInfo unixUser = Mono.Unix.UnixUserInfo.GetRealUser();
                return unixUser.UserName;
            }
            catch
            {
                return Environment.UserName;
            }
        }

        public string GetUserNameFromID(string ID)
        {
            Mono.Unix.UnixUserInfo[] users = Mono.Unix.UnixUserInfo.GetLocalUsers();
            foreach (Mono.Unix.UnixUserInfo user in users)
            {
                if (user.UserId.ToString() == ID)
                {
                    return user.UserName;
                }
            }
            return ID; //No lo ha encontrado el name dejo el mismo ID
        }

        public string GetLocalUserID()
        {
            return Mono.Unix.UnixUserInfo.GetRealUserId().ToString();
        }
        public string GetUserIDFromName(string username)
        {
            Mono.Unix.UnixUserInfo[] users = Mono.Unix.UnixUserInfo.GetLocalUsers();
            foreach (Mono.Unix.UnixUserInfo user in users)
            {
                if (user.UserName == username)
                {
                    return user.UserId.ToString();
                }
            }
            return null;
        }

        public string GetGroupIDFromName(string groupName)
        {
            Mono.Unix.UnixGroupInfo[] groups = Mono.Unix.UnixGroupInfo.GetLocalGroups();
            foreach (Mono.Unix.UnixGroupInfo group in groups)
            {
                if (group.GroupName == groupName)
                {
                    return group.GroupId.ToString();
                }
            }
            return null;
        }
    }
}
#endif
