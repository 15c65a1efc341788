/*
 * Holds the per-call context that travels with requests: credentials, organization, machine name,
 * security context, transaction id, client version values and an optional import author. It also
 * holds three smaller messages, each carrying one change to that context: transaction, security
 * context or credentials. Each message writes a version byte first, and the optional trailing
 * fields are written and read only when that version is 1. Deserialize rejects unknown versions by
 * throwing a version-not-supported exception that records the offending byte.
 * CallCtxMessageObjCreator hands out fresh instances through interfaces, the only way to reach the
 * messages' explicitly implemented members.
 */
using System;
using Codice.CM.Common;
using Codice.CM.Common.Serialization;
using Codice.Utils;

namespace PlasticPipe.PlasticProtocol.Messages
{
    /// <summary>
    /// Defaults are the current machine name, the normal security context and the implicit
    /// transaction. Initialize overwrites them all and picks the wire version from whether an
    /// import author was given.
    /// </summary>
    public class CmCallContextMessage : ICmCallContextMessage
    {
        void INetworkMessage.Serialize(PlasticBinaryWriter writer)
        {
            MethodVersion.Serialize(writer, mCallContextVersion);
            SerializedSecurityObjectManager.SerializeCredentials(mUserCredentials, writer);

            // A null organization is sent as an empty string, so the receiver gets it back as
            // empty, not null.
            if (mOrganization != null)
                writer.WriteString(mOrganization);
            else
                writer.WriteString(string.Empty);

            writer.WriteString(mMachineName);

            writer.WriteByte((byte)mSecurityCtx);
            SerializedObjectManager.SerializeGUID(mCurrentTransaction, writer);
            writer.WriteString(mVersion);
            writer.WriteInt16(mFullVersion);

            // The import author exists on the wire only in version 1. Version 0 ends after the
            // full version, and a null author is sent as an empty string.
            if (mCallContextVersion == 1)
            {
                if (mImportAuthor == null)
                    writer.WriteString(string.Empty);
                else
                    writer.WriteString(mImportAuthor);
            }
        }

        void INetworkMessage.Deserialize(PlasticBinaryReader reader)
        {
            // The version byte is read directly so that both 0 and 1 are accepted; a byte of 2,
            // for example, throws with both min and max passed as 0.
            var version = reader.ReadByte();
            if (version > 1)
            {
                throw new CmCallContextMessageVersionNotSupportedException(0, 0, version);
            }

            mUserCredentials = SerializedSecurityObjectManager.DeserializeCredentials(reader);
            mOrganization = reader.ReadString();
            // Surrounding whitespace is trimmed from a received organization; null or empty values
            // are kept as read.
            if (!string.IsNullOrEmpty(mOrganization))
                mOrganization = mOrganization.Trim();
            mMachineName = reader.ReadString();
            mSecurityCtx = (CmCallContext.SecurityContext)reader.ReadByte();
            mCurrentTransaction = SerializedObjectManager.DeserializeGUID(reader);
            mVersion = reader.ReadString();
            mFullVersion = reader.ReadInt16();
            // For version 0, mImportAuthor keeps whatever it held before, which is null on a fresh
            // instance.
            if (version == 1)
                mImportAuthor = reader.ReadString();
        }

        /// <summary>
        /// Overrides the version chosen by Initialize. Setting 1 makes Serialize write the import
        /// author; any other value leaves it out.
        /// </summary>
        void ICmCallContextMessage.SetVersion(byte version)
        {
            mCallContextVersion = version;
        }

        void ICmCallContextMessage.Initialize(
            Guid currentTransaction,
            string machineName,
            string organization,
            CmCallContext.SecurityContext securityCtx,
            Credentials userCredentials,
            string version,
            short fullVersion,
            string importAuthor)
        {
            mCurrentTransaction = currentTransaction;
            mMachineName = machineName;
            mOrganization = organization;
            mSecurityCtx = securityCtx;
            mUserCredentials = userCredentials;
            mVersion = version;
            mFullVersion = fullVersion;
            mImportAuthor = importAuthor;

            // For example, an import author of "" gives version 0 and is not sent, while any
            // non-empty author gives version 1.
            if (string.IsNullOrEmpty(importAuthor))
                mCallContextVersion = 0;
            else
                mCallContextVersion = 1;
        }

        Guid ICmCallContextMessage.CurrentTransaction
        {
            get { return mCurrentTransaction; }
            set { mCurrentTransaction = value; }
        }

        CmCallContext.SecurityContext ICmCallContextMessage.SecurityCtx
        {
            get { return mSecurityCtx; }
            set { mSecurityCtx = value; }
        }

        Credentials ICmCallContextMessage.UserCredentials
        {
            get { return mUserCredentials; }
            set { mUserCredentials = value; }
        }

        string ICmCallContextMessage.ImportAuthor
        {
            get { return mImportAuthor; }
            set { mImportAuthor = value; }
        }

        /// <summary>
        /// Organization, machine name and both version values have no setters; they change only
        /// through Initialize or Deserialize.
        /// </summary>
        string ICmCallContextMessage.Organization
        {
            get { return mOrganization; }
        }

        string ICmCallContextMessage.MachineName
        {
            get { return mMachineName; }
        }

        string ICmCallContextMessage.Version
        {
            get { return mVersion; }
        }

        short ICmCallContextMessage.FullVersion
        {
            get { return mFullVersion; }
        }

        Credentials mUserCredentials = null;
        string mOrganization = null;
        string mMachineName = CmEnvironment.MachineName;
        CmCallContext.SecurityContext mSecurityCtx = CmCallContext.SecurityContext.ctxNormal;
        Guid mCurrentTransaction = Constants.IMPLICIT_TRANSACTION;
        string mVersion = string.Empty;
        byte mCallContextVersion = 0;
        short mFullVersion;
        string mImportAuthor;
    }

    /// <summary>
    /// Thrown by CmCallContextMessage.Deserialize for a version above 1; it only stores the three
    /// bytes it is given.
    /// </summary>
    public class CmCallContextMessageVersionNotSupportedException : Exception
    {
        public byte MinVersionSupported;
        public byte MaxVersionSupported;
        public byte VersionNotSupported;

        public CmCallContextMessageVersionNotSupportedException(
            byte minVersionSupported,
            byte maxVersionSupported,
            byte versionNotSupported)
        {
            MinVersionSupported = minVersionSupported;
            MaxVersionSupported = maxVersionSupported;
            VersionNotSupported = versionNotSupported;
        }
    }

    /// <summary>
    /// Carries a new transaction id. Only version 0 is accepted when reading, and any other version
    /// byte throws.
    /// </summary>
    public class CmCallContextChangeInCurrentTransactionMessage : ITransactionCtxChange
    {
        void INetworkMessage.Serialize(PlasticBinaryWriter writer)
        {
            MethodVersion.Serialize(writer, mVersion);
            SerializedObjectManager.SerializeGUID(mTransactionId, writer);
        }

        void INetworkMessage.Deserialize(PlasticBinaryReader reader)
        {
            var version = reader.ReadByte();
            if (version != 0)
            {
                throw new CmCallContextChangeVersionNotSupportedException(
                    ChangeInCallContext.TransactionChanged, 0, 0, version);
            }

            mTransactionId = SerializedObjectManager.DeserializeGUID(reader);
        }

        /// <summary>
        /// Tags this message as a transaction change when it is reached through ICtxChangeMsg.
        /// </summary>
        ChangeInCallContext ICtxChangeMsg.GetType()
        {
            return ChangeInCallContext.TransactionChanged;
        }

        void ICtxChangeMsg.SetVersion(byte version)
        {
            mVersion = version;
        }

        Guid ITransactionCtxChange.GetTransactionId()
        {
            return mTransactionId;
        }

        void ITransactionCtxChange.SetTransactionId(Guid trId)
        {
            mTransactionId = trId;
        }

        Guid mTransactionId;
        byte mVersion = 0;
    }

    /// <summary>
    /// Carries a new security context and, from version 1, an import author. The version becomes 1
    /// only through SetVersion or when SetSecurityCtx receives a non-empty author.
    /// </summary>
    public class CmCallContextChangeInSecurityCtxMessage : ISecCtxChange
    {
        void INetworkMessage.Serialize(PlasticBinaryWriter writer)
        {
            MethodVersion.Serialize(writer, mVersion);
            writer.WriteByte((byte)mSecurityCtx);

            if (mVersion == 1)
                writer.WriteString(mImportAuthor);
        }

        void INetworkMessage.Deserialize(PlasticBinaryReader reader)
        {
            var version = reader.ReadByte();
            if (version > 1)
            {
                throw new CmCallContextChangeVersionNotSupportedException(
                    ChangeInCallContext.SecurityCtxChanged, 0, 0, version);
            }

            // The security context travels as a single byte and is cast back to the enum without a
            // range check.
            mSecurityCtx = (CmCallContext.SecurityContext)reader.ReadByte();

            if (version == 1)
                mImportAuthor = reader.ReadString();
        }

        ChangeInCallContext ICtxChangeMsg.GetType()
        {
            return ChangeInCallContext.SecurityCtxChanged;
        }

        void ICtxChangeMsg.SetVersion(byte version)
        {
            mVersion = version;
        }

        CmCallContext.SecurityContext ISecCtxChange.GetSecurityCtx()
        {
            return mSecurityCtx;
        }

        string ISecCtxChange.GetImportAuthor()
        {
            return mImportAuthor;
        }

        void ISecCtxChange.SetSecurityCtx(CmCallContext.SecurityContext ctx, string importAuthor)
        {
            mSecurityCtx = ctx;

            // A null or empty author leaves both the stored author and the version untouched, so
            // an earlier author and version 1 are kept.
            if (!string.IsNullOrEmpty(importAuthor))
            {
                mImportAuthor = importAuthor;
                mVersion = 1;
            }
        }

        CmCallContext.SecurityContext mSecurityCtx;
        string mImportAuthor;
        byte mVersion = 0;
    }

    /// <summary>
    /// Carries replacement credentials. The class is internal and is created through
    /// CallCtxMessageObjCreator; only version 0 is accepted when reading.
    /// </summary>
    internal class CmCallContextChangeInCredentialsMessage : ICredsCtxChange
    {
        void INetworkMessage.Serialize(PlasticBinaryWriter writer)
        {
            MethodVersion.Serialize(writer, mVersion);
            SerializedSecurityObjectManager.SerializeCredentials(mUserCredentials, writer);
        }

        void INetworkMessage.Deserialize(PlasticBinaryReader reader)
        {
            var version = reader.ReadByte();
            if (version != 0)
            {
                throw new CmCallContextChangeVersionNotSupportedException(
                    ChangeInCallContext.CredentialsChanged, 0, 0, version);
            }

            mUserCredentials = SerializedSecurityObjectManager.DeserializeCredentials(reader);
        }

        ChangeInCallContext ICtxChangeMsg.GetType()
        {
            return ChangeInCallContext.CredentialsChanged;
        }

        void ICtxChangeMsg.SetVersion(byte version)
        {
            mVersion = version;
        }

        Credentials ICredsCtxChange.GetUserCredentials()
        {
            return mUserCredentials;
        }

        void ICredsCtxChange.SetUserCredentials(Credentials creds)
        {
            mUserCredentials = creds;
        }

        Credentials mUserCredentials;
        byte mVersion;
    }

    /// <summary>
    /// Records which kind of change message failed and the unsupported version byte; the change
    /// messages above pass 0 for both min and max.
    /// </summary>
    public class CmCallContextChangeVersionNotSupportedException : Exception
    {
        public ChangeInCallContext Type;
        public byte MinVersionSupported;
        public byte MaxVersionSupported;
        public byte VersionNotSupported;

        public CmCallContextChangeVersionNotSupportedException(
            ChangeInCallContext type,
            byte minVersionSupported,
            byte maxVersionSupported,
            byte versionNotSupported)
        {
            Type = type;
            MinVersionSupported = minVersionSupported;
            MaxVersionSupported = maxVersionSupported;
            VersionNotSupported = versionNotSupported;
        }

        /// <summary>
        /// Linear search that returns the first exception whose Type matches, or null when none
        /// matches or the list is empty.
        /// </summary>
        public static CmCallContextChangeVersionNotSupportedException Get(
            ChangeInCallContext type,
            System.Collections.Generic.List<CmCallContextChangeVersionNotSupportedException> exceptions)
        {
            foreach (CmCallContextChangeVersionNotSupportedException exception in exceptions)
            {
                if (exception.Type == type)
                    return exception;
            }

            return null;
        }
    }

    /// <summary>
    /// Factory that returns a new instance on every call, typed as an interface so callers see only
    /// the explicitly implemented members.
    /// </summary>
    public class CallCtxMessageObjCreator : ICallCtxMsgObjCreator
    {
        ICmCallContextMessage ICallCtxMsgObjCreator.CreateCtxMsg()
        {
            return new CmCallContextMessage();
        }

        ITransactionCtxChange ICallCtxMsgObjCreator.CreateTransCtxChangeMsg()
        {
            return new CmCallContextChangeInCurrentTransactionMessage();
        }

        ISecCtxChange ICallCtxMsgObjCreator.CreateSecurityCtxChangeMsg()
        {
            return new CmCallContextChangeInSecurityCtxMessage();
        }

        ICredsCtxChange ICallCtxMsgObjCreator.CreateCredsCtxChangeMsg()
        {
            return new CmCallContextChangeInCredentialsMessage();
        }
    }
}
