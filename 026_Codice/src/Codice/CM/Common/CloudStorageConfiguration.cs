/*
 * Two serializable cloud storage settings records: one reaches storage through credentials and a
 * container, the other through a data folder URL and shared access signature.
 */
using System;

namespace Codice.CM.Common
{
    [Serializable]
    public class CloudStorageConfiguration
    {
        public string Credentials;
        public string Container;
        public bool IsEncrytionNeeded;
    }

    [Serializable]
    public class CloudStorageSasConfiguration
    {
        public string DataFolderUrl;
        public bool IsEncrytionNeeded;
        public string SharedAccessSignature;
    }
}
