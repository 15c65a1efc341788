/*
 * Serializable workspace record identified by its GUID, as Equals and GetHashCode use only Id.
 * Both constructors stamp the current machine name as the client machine.
 */
using System;

using Codice.Utils;

namespace Codice.CM.Common
{
    [Serializable]
    public class WorkspaceInfo : ObjectInfo
    {
        public enum Type
        {
            Standard = 0,
            Dynamic = 1,
            Network = 2,
            Temporary = 3,
        };

        /// <summary>
        /// Leaves Id as Guid.Empty, so all workspaces built this way compare equal.
        /// </summary>
        public WorkspaceInfo(string name, string path)
        {
            Name = name;
            ClientPath = path;
            ClientMachine = CmEnvironment.MachineName;
        }

        /// <summary>
        /// The type sets at most one of the three flags; Standard leaves all false.
        /// </summary>
        public WorkspaceInfo(string name, string path, Guid guid, Type type)
        {
            Name = name;
            ClientPath = path;
            Id = guid;
            IsDynamic = type == Type.Dynamic;
            IsNetwork = type == Type.Network;
            IsTemporary = type == Type.Temporary;
            ClientMachine = CmEnvironment.MachineName;
        }

        public override bool Equals(object obj)
        {
            if (!(obj is WorkspaceInfo)) return false;

            WorkspaceInfo wsInfo = (WorkspaceInfo)obj;
            return wsInfo.Id == Id;
        }

        public override int GetHashCode()
        {
            return Id.GetHashCode();
        }

        /// <summary>
        /// Reports the current machine, not ClientMachine, so it can differ from a stored or
        /// deserialized record's machine.
        /// </summary>
        public string ServerName
        {
            get
            {
                return CmEnvironment.MachineName;
            }
        }

        public string Name;
        public Guid Id = Guid.Empty;
        public string ClientPath;
        public string ClientMachine;
        public bool IsDynamic;
        public bool IsNetwork;
        public bool IsTemporary;
    }
}
