/*
 * Serializable workspace record holding its selector as raw bytes with a numeric type, plus client
 * machine, path and owner.
 */
using System;

namespace Codice.CM.Common
{
    [Serializable]
    public sealed class OldWorkspace
    {
        public long ObjId;
        public string Name;
        public byte[] SelectorData;
        public short SelectorType;
        public string ClientMachine;
        public string ClientPath;
        public long FIdOwner;
    }
}
