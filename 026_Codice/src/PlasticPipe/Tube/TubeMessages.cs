/*
 * Defines the tube protocol messages, each a small class with static builders and a Write/Read
 * pair. Write emits a one-byte message type followed by the fields. Read never consumes that byte,
 * because the receiver reads it first to pick the packet class, as
 * TubeDataConnection.PerformHandshake does. Requests carry strings such as credentials and user
 * names, a connection id, or nothing beyond the type byte. Responses carry a result byte, then an
 * error text only on ERROR and, for data connection responses, a host name on OK. Read must mirror
 * Write field for field, or every later byte on the stream is misread.
 */
using System;
using System.IO;
using System.Collections.Generic;

using Codice.CM.Common;
using Codice.CM.Common.Serialization;
using Codice.Utils;

namespace PlasticPipe.Tube
{
    class CreateControlConnPacket
    {
        public static CreateControlConnPacket Build(string userName, string password)
        {
            return new CreateControlConnPacket()
            {
                UserName = userName,
                Password = password,
            };
        }

        /// <summary>
        /// Field order here defines the wire layout: type byte, user name, password. Read takes the
        /// same two strings after the caller has consumed the type byte.
        /// </summary>
        public void Write(PlasticBinaryWriter writer)
        {
            writer.WriteByte((byte)MessageType);
            writer.WriteString(UserName);
            writer.WriteString(Password);
        }

        public void Read(BinaryReader reader)
        {
            UserName = reader.ReadString();
            Password = reader.ReadString();
        }

        const TubeMessagesTypes MessageType = TubeMessagesTypes.CREATE_CONTROL_CONN;

        public string UserName;
        public string Password;
    }

    class CreateControlConnResponsePacket
    {
        /// <summary>
        /// OK responses carry no error text, so ErrorMsg stays null.
        /// </summary>
        public static CreateControlConnResponsePacket BuildSuccessfulResponsePacket()
        {
            return new CreateControlConnResponsePacket()
            {
                Result = TubeResultStatus.OK,
            };
        }

        public static CreateControlConnResponsePacket BuildFailedResponsePacket(
            string errorMsg)
        {
            // ERROR is the only result for which Write includes ErrorMsg, so the text given here
            // is what the peer receives.
            return new CreateControlConnResponsePacket()
            {
                Result = TubeResultStatus.ERROR,
                ErrorMsg = errorMsg,
            };
        }

        /// <summary>
        /// The error text is written only for ERROR, so an OK response is just the type and the
        /// result values.
        /// </summary>
        public void Write(PlasticBinaryWriter writer)
        {
            writer.WriteByte((byte)MessageType);
            writer.WriteByte((byte)Result);
            if (Result.Equals(TubeResultStatus.ERROR))
            {
                writer.WriteString(ErrorMsg);
            }
        }

        public void Read(BinaryReader reader)
        {
            // Any result other than ERROR reads nothing more, which matches what Write sends.
            Result = (TubeResultStatus)reader.ReadByte();
            if (Result.Equals(TubeResultStatus.ERROR))
                ErrorMsg = reader.ReadString();
        }

        const TubeMessagesTypes MessageType = TubeMessagesTypes.CREATE_CONTROL_CONN_RESP;

        /// <summary>
        /// Decides which optional fields Write emits and Read expects.
        /// </summary>
        public TubeResultStatus Result;
        public string ErrorMsg;
    }

    class KeepAliveControlConnPacket
    {
        /// <summary>
        /// Each packet carries a fresh value derived from a new Guid, so consecutive keep-alives
        /// differ in payload.
        /// </summary>
        public static KeepAliveControlConnPacket Build()
        {
            return new KeepAliveControlConnPacket()
            {
                Data = ShortGuid.Get(Guid.NewGuid()),
            };
        }

        /// <summary>
        /// Read only stores the payload string, and nothing in this class checks its content.
        /// </summary>
        public void Write(PlasticBinaryWriter writer)
        {
            writer.WriteByte((byte)MessageType); //keep alive is 17
            writer.WriteString(Data);
        }

        public void Read(BinaryReader reader)
        {
            Data = reader.ReadString();
        }

        const TubeMessagesTypes MessageType = TubeMessagesTypes.KEEP_ALIVE_CONTROL_CONN;

        public string Data;
    }

    class CreateDataConnPacket
    {
        /// <summary>
        /// userToConnect is the host of the Plastic server the data connection should reach, since
        /// PerformHandshake passes plasticServer.Host here.
        /// </summary>
        public static CreateDataConnPacket Build(
            string userName,
            string password,
            string userToConnect)
        {
            return new CreateDataConnPacket()
            {
                User = userName,
                Password = password,
                UserToConnect = userToConnect,
            };
        }

        /// <summary>
        /// Layout is type byte, user, password, target host. Read takes the three strings in the
        /// same order.
        /// </summary>
        public void Write(PlasticBinaryWriter writer)
        {
            writer.WriteByte((byte)MessageType);
            writer.WriteString(User);
            writer.WriteString(Password);
            writer.WriteString(UserToConnect);
        }

        public void Read(BinaryReader reader)
        {
            User = reader.ReadString();
            Password = reader.ReadString();
            UserToConnect = reader.ReadString();
        }

        const TubeMessagesTypes MessageType = TubeMessagesTypes.CREATE_DATA_CONN;

        public string User;
        public string Password;
        public string UserToConnect;
    }

    class ClientCreateDataConnPacket
    {
        /// <summary>
        /// Write and Read neither send nor restore this flag. It can therefore be true only on an
        /// instance built by WrongRequestReceivedPacket, never on one produced by Read.
        /// </summary>
        internal bool WrongRequestReceived = false;

        internal static ClientCreateDataConnPacket WrongRequestReceivedPacket()
        {
            return new ClientCreateDataConnPacket()
            {
                WrongRequestReceived = true,
            };
        }

        public static ClientCreateDataConnPacket Build(Guid connectionId)
        {
            return new ClientCreateDataConnPacket()
            {
                ConnectionId = connectionId,
            };
        }

        public void Write(PlasticBinaryWriter writer)
        {
            writer.WriteByte((byte)MessageType);
            // The id travels as Guid.ToString() text in the default hyphenated form. Read parses
            // it back with the Guid string constructor, which throws FormatException on malformed
            // text.
            writer.WriteString(ConnectionId.ToString());
        }

        public void Read(BinaryReader reader)
        {
            ConnectionId = new Guid(reader.ReadString());
        }

        const TubeMessagesTypes MessageType = TubeMessagesTypes.CLIENT_CREATE_DATA_CONN;

        public Guid ConnectionId;
    }

    class CreateDataConnAckPacket
    {
        public static CreateDataConnAckPacket Build(Guid connectionId, string hostname)
        {
            return new CreateDataConnAckPacket()
            {
                ConnectionId = connectionId,
                Hostname = hostname,
            };
        }

        /// <summary>
        /// The connection id text comes first, then the host name, and Read must parse them in this
        /// order.
        /// </summary>
        public void Write(PlasticBinaryWriter writer)
        {
            writer.WriteByte((byte)MessageType);
            writer.WriteString(ConnectionId.ToString());
            writer.WriteString(Hostname);
        }

        public void Read(BinaryReader reader)
        {
            ConnectionId = new Guid(reader.ReadString());
            Hostname = reader.ReadString();
        }

        const TubeMessagesTypes MessageType = TubeMessagesTypes.CREATE_DATA_CONN_ACK;

        /// <summary>
        /// Sent as text, not raw bytes, so both sides depend on the Guid string form.
        /// </summary>
        public Guid ConnectionId;
        public string Hostname;
    }

    class CreateDataConnResponsePacket
    {
        /// <summary>
        /// The host name given here is what CreateTubeDataConnection hands back to its caller as
        /// remoteHostname.
        /// </summary>
        public static CreateDataConnResponsePacket BuildSuccessfulResponsePacket(string hostname)
        {
            return new CreateDataConnResponsePacket()
            {
                Result = TubeResultStatus.OK,
                Hostname = hostname,
            };
        }

        /// <summary>
        /// On ERROR the host name is not written, so the receiving side ends with Hostname unset.
        /// </summary>
        public static CreateDataConnResponsePacket BuildFailedResponsePacket(
            string errorMsg)
        {
            return new CreateDataConnResponsePacket()
            {
                Result = TubeResultStatus.ERROR,
                ErrorMsg = errorMsg,
            };
        }

        /// <summary>
        /// ERROR carries the error text and OK carries the host name, so the two branches are
        /// exclusive. For example, an OK reply for host 'srv' is type, OK, 'srv'. A result that is
        /// neither writes nothing after the result byte.
        /// </summary>
        public void Write(PlasticBinaryWriter writer)
        {
            writer.WriteByte((byte)MessageType);
            writer.WriteByte((byte)Result);
            if (Result.Equals(TubeResultStatus.ERROR))
                writer.WriteString(ErrorMsg);
            if (Result.Equals(TubeResultStatus.OK))
                writer.WriteString(Hostname);
        }

        public void Read(BinaryReader reader)
        {
            // PerformHandshake relies on Hostname being filled only for OK. For ERROR, only
            // ErrorMsg is read and Hostname stays null on a new instance.
            Result = (TubeResultStatus)reader.ReadByte();
            if (Result.Equals(TubeResultStatus.ERROR))
                ErrorMsg = reader.ReadString();
            if (Result.Equals(TubeResultStatus.OK))
                Hostname = reader.ReadString();
        }

        const TubeMessagesTypes MessageType = TubeMessagesTypes.CREATE_DATA_CONN_RESP;

        public TubeResultStatus Result;
        public string ErrorMsg;
        public string Hostname;
    }

    /// <summary>
    /// Same field layout as CreateControlConnPacket, user name then password, told apart only by
    /// the type byte.
    /// </summary>
    public class StartTubeSessionPacket
    {
        public static StartTubeSessionPacket Build(string userName, string password)
        {
            return new StartTubeSessionPacket()
            {
                UserName = userName,
                Password = password,
            };
        }

        public void Write(PlasticBinaryWriter writer)
        {
            writer.WriteByte((byte)MessageType);
            writer.WriteString(UserName);
            writer.WriteString(Password);
        }

        public void Read(BinaryReader reader)
        {
            UserName = reader.ReadString();
            Password = reader.ReadString();
        }

        const TubeMessagesTypes MessageType = TubeMessagesTypes.OPEN_TUBE_SESSION;

        public string UserName;
        public string Password;
    }

    /// <summary>
    /// Result byte, then the error text only on ERROR, exactly as in
    /// CreateControlConnResponsePacket; only the type byte differs.
    /// </summary>
    public class StartTubeSessionResponsePacket
    {
        public static StartTubeSessionResponsePacket BuildSuccessfulResponsePacket()
        {
            return new StartTubeSessionResponsePacket()
            {
                Result = TubeResultStatus.OK,
            };
        }

        public static StartTubeSessionResponsePacket BuildFailedResponsePacket(
            string errorMsg)
        {
            return new StartTubeSessionResponsePacket()
            {
                Result = TubeResultStatus.ERROR,
                ErrorMsg = errorMsg,
            };
        }

        public void Write(PlasticBinaryWriter writer)
        {
            writer.WriteByte((byte)MessageType);
            writer.WriteByte((byte)Result);
            if (Result.Equals(TubeResultStatus.ERROR))
            {
                writer.WriteString(ErrorMsg);
            }
        }

        public void Read(BinaryReader reader)
        {
            Result = (TubeResultStatus)reader.ReadByte();
            if (Result.Equals(TubeResultStatus.ERROR))
                ErrorMsg = reader.ReadString();
        }

        const TubeMessagesTypes MessageType = TubeMessagesTypes.OPEN_TUBE_SESSION_RESP;

        public TubeResultStatus Result;
        public string ErrorMsg;
    }

    /// <summary>
    /// Source user comes first, then destination user. Swapping them in Write or Read alone would
    /// silently exchange the two names on the receiving side.
    /// </summary>
    public class CreateTubePacket
    {
        public static CreateTubePacket Build(string srcUser, string dstUser)
        {
            return new CreateTubePacket()
            {
                SrcUser = srcUser,
                DstUser = dstUser,
            };
        }

        public void Write(PlasticBinaryWriter writer)
        {
            writer.WriteByte((byte)MessageType);
            writer.WriteString(SrcUser);
            writer.WriteString(DstUser);
        }

        public void Read(BinaryReader reader)
        {
            SrcUser = reader.ReadString();
            DstUser = reader.ReadString();
        }

        const TubeMessagesTypes MessageType = TubeMessagesTypes.CREATE_TUBE;

        public string SrcUser;
        public string DstUser;
    }

    /// <summary>
    /// Same OK/ERROR layout as the session response; only the type byte tells them apart.
    /// </summary>
    public class CreateTubeResponsePacket
    {
        public static CreateTubeResponsePacket BuildSuccessfulResponsePacket()
        {
            return new CreateTubeResponsePacket()
            {
                Result = TubeResultStatus.OK,
            };
        }

        public static CreateTubeResponsePacket BuildFailedResponsePacket(
            string errorMsg)
        {
            return new CreateTubeResponsePacket()
            {
                Result = TubeResultStatus.ERROR,
                ErrorMsg = errorMsg,
            };
        }

        public void Write(PlasticBinaryWriter writer)
        {
            writer.WriteByte((byte)MessageType);
            writer.WriteByte((byte)Result);
            if (Result.Equals(TubeResultStatus.ERROR))
            {
                writer.WriteString(ErrorMsg);
            }
        }

        public void Read(BinaryReader reader)
        {
            Result = (TubeResultStatus)reader.ReadByte();
            if (Result.Equals(TubeResultStatus.ERROR))
                ErrorMsg = reader.ReadString();
        }

        const TubeMessagesTypes MessageType = TubeMessagesTypes.CREATE_TUBE_RESP;

        public TubeResultStatus Result;
        public string ErrorMsg;
    }

    /// <summary>
    /// Same layout as CreateTubePacket, so the type byte is all that tells a delete request from a
    /// create request.
    /// </summary>
    public class DeleteTubePacket
    {
        public static DeleteTubePacket Build(string srcUser, string dstUser)
        {
            return new DeleteTubePacket()
            {
                SrcUser = srcUser,
                DstUser = dstUser,
            };
        }

        public void Write(PlasticBinaryWriter writer)
        {
            writer.WriteByte((byte)MessageType);
            writer.WriteString(SrcUser);
            writer.WriteString(DstUser);
        }

        public void Read(BinaryReader reader)
        {
            SrcUser = reader.ReadString();
            DstUser = reader.ReadString();
        }

        const TubeMessagesTypes MessageType = TubeMessagesTypes.DELETE_TUBE;

        public string SrcUser;
        public string DstUser;
    }

    /// <summary>
    /// Same OK/ERROR layout as the create-tube response, distinguished only by its type byte.
    /// </summary>
    public class DeleteTubeResponsePacket
    {
        public static DeleteTubeResponsePacket BuildSuccessfulResponsePacket()
        {
            return new DeleteTubeResponsePacket()
            {
                Result = TubeResultStatus.OK,
            };
        }

        public static DeleteTubeResponsePacket BuildFailedResponsePacket(
            string errorMsg)
        {
            return new DeleteTubeResponsePacket()
            {
                Result = TubeResultStatus.ERROR,
                ErrorMsg = errorMsg,
            };
        }

        public void Write(PlasticBinaryWriter writer)
        {
            writer.WriteByte((byte)MessageType);
            writer.WriteByte((byte)Result);
            if (Result.Equals(TubeResultStatus.ERROR))
            {
                writer.WriteString(ErrorMsg);
            }
        }

        public void Read(BinaryReader reader)
        {
            Result = (TubeResultStatus)reader.ReadByte();
            if (Result.Equals(TubeResultStatus.ERROR))
                ErrorMsg = reader.ReadString();
        }

        const TubeMessagesTypes MessageType = TubeMessagesTypes.DELETE_TUBE_RESP;

        public TubeResultStatus Result;
        public string ErrorMsg;
    }

    /// <summary>
    /// A request with no body: only the type byte is written, and there is no Read because nothing
    /// follows it.
    /// </summary>
    public class ListUserTubesPacket
    {
        public void Write(PlasticBinaryWriter writer)
        {
            writer.WriteByte((byte)MessageType);
        }

        const TubeMessagesTypes MessageType = TubeMessagesTypes.USER_TUBES;
    }

    public class ListUserTubesResponsePacket
    {
        /// <summary>
        /// Keeps a reference to the given list rather than a copy, so changes to it before Write
        /// appear in the packet. Write needs the list to be non-null.
        /// </summary>
        internal static ListUserTubesResponsePacket Build(List<TubeUser> srcUsers)
        {
            return new ListUserTubesResponsePacket()
            {
                Users = srcUsers,
            };
        }

        internal void Write(PlasticBinaryWriter writer)
        {
            writer.WriteByte((byte)MessageType);
            // Layout is an Int32 user count, then each user's name and connected flag. For two
            // users that is 2, name1, flag1, name2, flag2.
            writer.WriteInt32(Users.Count);
            foreach(TubeUser user in Users)
            {
                writer.WriteString(user.Name);
                writer.WriteBool(user.Connected);
            }
        }

        public void Read(BinaryReader reader)
        {
            // A count of zero or below yields an empty list. Read always replaces Users with a new
            // list rather than appending.
            int usersCount = reader.ReadInt32();
            Users = new List<TubeUser>();
            for (int i = 0; i < usersCount; i++)
            {
                TubeUser user = new TubeUser();
                user.Name = reader.ReadString();
                user.Connected = reader.ReadBoolean();
                Users.Add(user);
            }
        }

        const TubeMessagesTypes MessageType = TubeMessagesTypes.USER_TUBES_RESPONSE;

        public List<TubeUser> Users;
    }

    /// <summary>
    /// A body-less request like ListUserTubesPacket, told apart only by its type byte.
    /// </summary>
    public class ListTubesSharedWithUserPacket
    {
        public void Write(PlasticBinaryWriter writer)
        {
            writer.WriteByte((byte)MessageType);
        }

        const TubeMessagesTypes MessageType = TubeMessagesTypes.SHARED_WITH_USER_TUBES;
    }

    /// <summary>
    /// Same wire layout and list handling as ListUserTubesResponsePacket; only the type byte
    /// differs, so the receiver must pick the class from that byte.
    /// </summary>
    public class ListTubesSharedWithUserResponsePacket
    {
        const TubeMessagesTypes MessageType = TubeMessagesTypes.SHARED_WITH_USER_TUBES_RESPONSE;

        /// <summary>
        /// Null until Build sets it or Read fills it, and Write needs it non-null.
        /// </summary>
        public List<TubeUser> Users;

        internal static ListTubesSharedWithUserResponsePacket Build(
            List<TubeUser> users)
        {
            return new ListTubesSharedWithUserResponsePacket()
            {
                Users = users,
            };
        }

        internal void Write(PlasticBinaryWriter writer)
        {
            writer.WriteByte((byte)MessageType);
            writer.WriteInt32(Users.Count);
            foreach (TubeUser user in Users)
            {
                writer.WriteString(user.Name);
                writer.WriteBool(user.Connected);
            }
        }

        /// <summary>
        /// Mirrors Write, reading the count first and then name and flag per user, and builds a
        /// fresh list each time.
        /// </summary>
        public void Read(BinaryReader reader)
        {
            int usersCount = reader.ReadInt32();
            Users = new List<TubeUser>();
            for (int i = 0; i < usersCount; i++)
            {
                TubeUser user = new TubeUser();
                user.Name = reader.ReadString();
                user.Connected = reader.ReadBoolean();
                Users.Add(user);
            }
        }
    }
}
