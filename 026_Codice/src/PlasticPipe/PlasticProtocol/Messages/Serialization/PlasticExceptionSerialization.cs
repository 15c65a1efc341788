/*
 * Converts exceptions to and from a compact binary form for the Plastic protocol. Every serialized
 * exception starts with one tag byte taken from PlasticExceptionType, followed by a body written
 * by a nested serializer chosen for that tag. The two Serialize entry points pick the tag by
 * runtime type tests. DeserializePlasticException reads the tag and tries the CmException family
 * first, then the protocol-level exceptions. Each nested serializer pair must write and read
 * exactly the same fields in the same order, because the stream carries no field names or lengths
 * beyond what each body writes itself.
 */
using System;

using Codice.CM.Common;
using Codice.CM.Common.Serialization;
using Codice.CM.Common.Merge;

namespace PlasticPipe.PlasticProtocol.Messages.Serialization
{
    internal static class PlasticExceptionSerialization
    {
        /// <summary>
        /// Handles protocol-level exceptions: method version or method-not-found errors and
        /// call-context version errors. protocolVersion only affects MethodNotFoundException, whose
        /// id is written as a byte or a UInt16 depending on it. Any other exception type is
        /// rejected with NotSupportedException, so callers must route CmException instances to
        /// SerializeCmException instead.
        /// </summary>
        internal static void SerializePlasticProtocolException(
            Exception e,
            byte protocolVersion,
            PlasticBinaryWriter writer)
        {
            // Each branch writes the tag byte first and then the type-specific body, and returns
            // so that no second tag is written.
            if (e is MethodVersion.MethodVersionNotSupportedException)
            {
                TypeAndVersion.SerializeVersionAndType(0,
                    PlasticExceptionType.MethodVersionNotSupportedException, writer);

                MethodVersionNotSupportedExceptionSerializer.Serialize(
                    e as MethodVersion.MethodVersionNotSupportedException, writer);
                return;
            }

            if (e is MethodVersion.MethodNotFoundException)
            {
                TypeAndVersion.SerializeVersionAndType(0,
                    PlasticExceptionType.MethodNotFoundException, writer);

                MethodNotFoundExceptionSerializer.Serialize(
                    e as MethodVersion.MethodNotFoundException, protocolVersion, writer);
                return;
            }

            if (e is CmCallContextChangeVersionNotSupportedException)
            {
                TypeAndVersion.SerializeVersionAndType(0,
                    PlasticExceptionType.CallContextChangeVersionNotSupportedException, writer);

                CmCallContextChangeVersionNotSupportedExceptionSerializer.Serialize(
                    e as CmCallContextChangeVersionNotSupportedException, writer);
                return;
            }

            if (e is CmCallContextMessageVersionNotSupportedException)
            {
                TypeAndVersion.SerializeVersionAndType(0,
                    PlasticExceptionType.CmCallContextMessageVersionNotSupportedException, writer);

                CmCallContextMessageVersionNotSupportedExceptionSerializer.Serialize(
                    e as CmCallContextMessageVersionNotSupportedException, writer);
                return;
            }

            throw new NotSupportedException("Not supported exception type.");
        }

        internal static void SerializeCmException(CmException e, PlasticBinaryWriter writer)
        {
            // The first matching `is` test wins. An exception that would satisfy several tests
            // gets the tag of the earliest one, so moving a branch changes which tag and body
            // layout a peer receives. For example, placing CmSecurityException above
            // CmSecurityAclException would send any ACL exception that also matches it as a plain
            // security exception without its permission fields.
            if (e is CmPathSecurityException)
            {
                TypeAndVersion.SerializeVersionAndType(0, PlasticExceptionType.CmPathSecurityException, writer);
                CmPathSecurityExceptionSerializer.Serialize(e as CmPathSecurityException, writer);
            }
            else if (e is CmSecurityAclException)
            {
                TypeAndVersion.SerializeVersionAndType(0, PlasticExceptionType.CmSecurityAclException, writer);
                CmSecurityAclExceptionSerializer.Serialize(e as CmSecurityAclException, writer);
            }
            else if (e is CmSecurityException)
            {
                TypeAndVersion.SerializeVersionAndType(0, PlasticExceptionType.CmSecurityException, writer);
                BaseCmExceptionSerializer.Serialize(e, writer);
            }
            else if (e is CmBeforeTriggerException)
            {
                TypeAndVersion.SerializeVersionAndType(0, PlasticExceptionType.CmBeforeTriggerException, writer);
                BaseCmExceptionSerializer.Serialize(e, writer);
            }
            else if (e is CmAfterTriggerException)
            {
                TypeAndVersion.SerializeVersionAndType(0, PlasticExceptionType.CmAfterTriggerException, writer);
                BaseCmExceptionSerializer.Serialize(e, writer);
            }
            else if (e is CmItemLoadedTwiceOnTreeException)
            {
                TypeAndVersion.SerializeVersionAndType(0, PlasticExceptionType.CmItemLoadedTwiceOnTreeException, writer);
                CmItemLoadedTwiceOnTreeExceptionSerializer.Serialize(e as CmItemLoadedTwiceOnTreeException, writer);
            }
            else if (e is CmRevisionLoadedTwiceOnTreeException)
            {
                TypeAndVersion.SerializeVersionAndType(0, PlasticExceptionType.CmRevisionLoadedTwiceOnTreeException, writer);
                CmRevisionLoadedTwiceOnTreeExceptionSerializer.Serialize(e as CmRevisionLoadedTwiceOnTreeException, writer);
            }
            else if (e is CmAuthenticationMismatchException)
            {
                TypeAndVersion.SerializeVersionAndType(0, PlasticExceptionType.CmAuthenticationMismatchException, writer);
                CmAuthenticationMismatchExceptionSerializer.Serialize(e as CmAuthenticationMismatchException, writer);
            }
            else if (e is CmUserUnknownException)
            {
                TypeAndVersion.SerializeVersionAndType(0, PlasticExceptionType.CmUserUnknownException, writer);
                BaseCmExceptionSerializer.Serialize(e, writer);
            }
            else if (e is CmInvalidPasswordException)
            {
                TypeAndVersion.SerializeVersionAndType(0, PlasticExceptionType.CmInvalidPasswordException, writer);
                BaseCmExceptionSerializer.Serialize(e, writer);
            }
            else if (e is Codice.CM.Common.CmTokenExpiredException)
            {
                TypeAndVersion.SerializeVersionAndType(0, PlasticExceptionType.CmTokenExpiredException, writer);
                BaseCmExceptionSerializer.Serialize(e, writer);
            }
            else if (e is CmOidcStateAuthenticationPendingException)
            {
                TypeAndVersion.SerializeVersionAndType(0,
                    PlasticExceptionType.CmOidcStateAuthenticationPendingException, writer);
                BaseCmExceptionSerializer.Serialize(e, writer);
            }
            else if (e is CmAuthenticationException)
            {
                TypeAndVersion.SerializeVersionAndType(0, PlasticExceptionType.CmAuthenticationException, writer);
                BaseCmExceptionSerializer.Serialize(e, writer);
            }
            else if (e is CmMergeNeededException)
            {
                TypeAndVersion.SerializeVersionAndType(0, PlasticExceptionType.CmMergeNeededException, writer);
                CmMergeNeededExceptionSerializer.Serialize(e as CmMergeNeededException, writer);
            }
            else if (e is CmConflictCannotBeResolvedException)
            {
                TypeAndVersion.SerializeVersionAndType(
                    0, PlasticExceptionType.CmConflictCannotBeResolvedException, writer);
                CmConflictCannotBeResolvedExceptionSerializer.Serialize(e as CmConflictCannotBeResolvedException, writer);
            }
            else if (e is CmServerCertificateException)
            {
                TypeAndVersion.SerializeVersionAndType(0, PlasticExceptionType.CmServerCertificateException, writer);
                CmServerCertificateExceptionSerializer.Serialize(e as CmServerCertificateException, writer);
            }
            else if (e is CmOrganizationMigratedException)
            {
                TypeAndVersion.SerializeVersionAndType(0, PlasticExceptionType.CmOrganizationMigratedException, writer);
                CmOrganizationMigratedExceptionSerializer.Serialize(e as CmOrganizationMigratedException, writer);
            }
            else
            {
                TypeAndVersion.SerializeVersionAndType(0, PlasticExceptionType.CmException, writer);
                BaseCmExceptionSerializer.Serialize(e, writer);
            }
        }

        /// <summary>
        /// Reads one tag byte and dispatches on it. CmException tags are tried first. The remaining
        /// tags go to the protocol-exception reader, which returns null for any tag it does not
        /// know. On that null path only the tag byte has been consumed.
        /// </summary>
        internal static Exception DeserializePlasticException(
            PlasticBinaryReader reader,
            byte protocolVersion)
        {
            PlasticExceptionType type = TypeAndVersion.DeserializeType(reader);

            CmException ex;
            if (TryDeserializeCmExceptionFromType(type, reader, out ex))
                return ex;

            return DeserializePlasticPipeExceptionFromType(type, protocolVersion, reader);
        }

        /// <summary>
        /// Same as DeserializePlasticException but limited to the CmException family. For
        /// protocol-exception tags it returns null after consuming just the tag byte and leaves the
        /// body unread in the stream.
        /// </summary>
        internal static CmException DeserializeCmException(PlasticBinaryReader reader)
        {
            PlasticExceptionType type = TypeAndVersion.DeserializeType(reader);

            CmException ex;
            if (TryDeserializeCmExceptionFromType(type, reader, out ex))
                return ex;

            return null;
        }

        /// <summary>
        /// Mirrors SerializePlasticProtocolException. The same protocolVersion used when writing
        /// must be passed here, or the MethodNotFound id is read with the wrong width.
        /// </summary>
        static Exception DeserializePlasticPipeExceptionFromType(
            PlasticExceptionType type,
            byte protocolVersion,
            PlasticBinaryReader reader)
        {
            switch (type)
            {
                case PlasticExceptionType.MethodVersionNotSupportedException:
                    return MethodVersionNotSupportedExceptionSerializer.Deserialize(reader);
                case PlasticExceptionType.MethodNotFoundException:
                    return MethodNotFoundExceptionSerializer.Deserialize(protocolVersion, reader);
                case PlasticExceptionType.CallContextChangeVersionNotSupportedException:
                    return CmCallContextChangeVersionNotSupportedExceptionSerializer.Deserialize(reader);
                case PlasticExceptionType.CmCallContextMessageVersionNotSupportedException:
                    return CmCallContextMessageVersionNotSupportedExceptionSerializer.Deserialize(reader);
                default:
                    return null;
            }
        }

        /// <summary>
        /// Returns true and the rebuilt exception for every CmException-family tag, and false with
        /// a null result otherwise. Tags whose body is only the generic message and arguments share
        /// DeserializeBasicCmException. The other tags each use their own body reader.
        /// </summary>
        static bool TryDeserializeCmExceptionFromType(
            PlasticExceptionType type, PlasticBinaryReader reader, out CmException ex)
        {
            switch (type)
            {
                case PlasticExceptionType.CmException:
                case PlasticExceptionType.CmSecurityException:
                case PlasticExceptionType.CmBeforeTriggerException:
                case PlasticExceptionType.CmAfterTriggerException:
                case PlasticExceptionType.CmAuthenticationException:
                case PlasticExceptionType.CmUserUnknownException:
                case PlasticExceptionType.CmInvalidPasswordException:
                case PlasticExceptionType.CmTokenExpiredException:
                case PlasticExceptionType.CmOidcStateAuthenticationPendingException:
                    // These nine tags are exactly the nine that CreateException knows, so on this
                    // path the result is not null.
                    ex = DeserializeBasicCmException(type, reader);
                    return true;
                case PlasticExceptionType.CmItemLoadedTwiceOnTreeException:
                    ex = CmItemLoadedTwiceOnTreeExceptionSerializer.Deserialize(reader);
                    return true;
                case PlasticExceptionType.CmRevisionLoadedTwiceOnTreeException:
                    ex = CmRevisionLoadedTwiceOnTreeExceptionSerializer.Deserialize(reader);
                    return true;
                case PlasticExceptionType.CmSecurityAclException:
                    ex = CmSecurityAclExceptionSerializer.Deserialize(reader);
                    return true;
                case PlasticExceptionType.CmPathSecurityException:
                    ex = CmPathSecurityExceptionSerializer.Deserialize(reader);
                    return true;
                case PlasticExceptionType.CmAuthenticationMismatchException:
                    ex = CmAuthenticationMismatchExceptionSerializer.Deserialize(reader);
                    return true;
                case PlasticExceptionType.CmMergeNeededException:
                    ex = CmMergeNeededExceptionSerializer.Deserialize(reader);
                    return true;
                case PlasticExceptionType.CmConflictCannotBeResolvedException:
                    ex = CmConflictCannotBeResolvedExceptionSerializer.Deserialize(reader);
                    return true;
                case PlasticExceptionType.CmServerCertificateException:
                    ex = CmServerCertificateExceptionSerializer.Deserialize(reader);
                    return true;
                case PlasticExceptionType.CmOrganizationMigratedException:
                    ex = CmOrganizationMigratedExceptionSerializer.Deserialize(reader);
                    return true;
            }

            ex = null;
            return false;
        }

        /// <summary>
        /// Reads the generic body of message id, argument list and default message. It then builds
        /// the concrete exception for the tag and attaches the default message. The null check
        /// matters only if this is called with a tag CreateException does not handle.
        /// </summary>
        static CmException DeserializeBasicCmException(
            PlasticExceptionType type,
            PlasticBinaryReader reader)
        {
            string messageId;
            object[] paramList;
            string defaultMessage;

            BaseCmExceptionSerializer.Deserialize(reader, out messageId, out paramList, out defaultMessage);

            CmException result = CreateException(type, messageId, paramList);

            if (result != null)
                result.SetDefaultMessage(defaultMessage);

            return result;
        }

        /// <summary>
        /// Maps a basic tag back to a concrete exception. The last four cases build their exception
        /// from paramList alone, so the transmitted messageId is dropped for them. Unknown tags
        /// return null.
        /// </summary>
        static CmException CreateException(
            PlasticExceptionType type,
            string messageId,
            object[] paramList)
        {
            switch (type)
            {
                case PlasticExceptionType.CmException:
                    return new CmException(messageId, paramList);
                case PlasticExceptionType.CmSecurityException:
                    return new CmSecurityException(messageId, paramList);
                case PlasticExceptionType.CmBeforeTriggerException:
                    return new CmBeforeTriggerException(messageId, paramList);
                case PlasticExceptionType.CmAfterTriggerException:
                    return new CmAfterTriggerException(messageId, paramList);
                case PlasticExceptionType.CmAuthenticationException:
                    return new CmAuthenticationException(messageId, paramList);
                case PlasticExceptionType.CmUserUnknownException:
                    return new CmUserUnknownException(paramList);
                case PlasticExceptionType.CmInvalidPasswordException:
                    return new CmInvalidPasswordException(paramList);
                case PlasticExceptionType.CmTokenExpiredException:
                    return new CmTokenExpiredException(paramList);
                case PlasticExceptionType.CmOidcStateAuthenticationPendingException:
                    return new CmOidcStateAuthenticationPendingException(paramList);
            }

            return null;
        }

        /// <summary>
        /// The body is three bytes in order: minimum supported, maximum supported, and the rejected
        /// version. Deserialize must read them in that same order.
        /// </summary>
        static class MethodVersionNotSupportedExceptionSerializer
        {
            internal static void Serialize(
                MethodVersion.MethodVersionNotSupportedException e,
                PlasticBinaryWriter writer)
            {
                writer.WriteByte(e.MinVersionSupported);
                writer.WriteByte(e.MaxVersionSupported);
                writer.WriteByte(e.VersionNotSupported);
            }

            internal static MethodVersion.MethodVersionNotSupportedException Deserialize(PlasticBinaryReader reader)
            {
                byte minVersion = reader.ReadByte();
                byte maxVersion = reader.ReadByte();
                byte versionNotSupported = reader.ReadByte();

                return new MethodVersion.MethodVersionNotSupportedException(
                    minVersion, maxVersion, versionNotSupported);
            }
        }

        /// <summary>
        /// The width of the method id depends on the negotiated protocol version. For version 0 it
        /// is one byte. For any later version it is a UInt16.
        /// </summary>
        static class MethodNotFoundExceptionSerializer
        {
            internal static void Serialize(
                MethodVersion.MethodNotFoundException e,
                byte version,
                PlasticBinaryWriter writer)
            {
                // Newer peers get the full 16-bit id, for example 300 is written as two bytes and
                // read back as 300.
                if (version > 0)
                {
                    writer.WriteUInt16(e.MethodNotFound);
                    return;
                }

                // Version 0 peers can read only one byte, so ids above 255 are clamped. For
                // example, id 300 is sent as 255 and the receiver sees 255, while id 42 passes
                // through unchanged.
                writer.WriteByte(e.MethodNotFound > 255 ? (byte)255 : (byte)e.MethodNotFound);
            }

            internal static MethodVersion.MethodNotFoundException Deserialize(
                byte version, PlasticBinaryReader reader)
            {
                // The branch here must match the writer's: reading a UInt16 where a single byte
                // was written would also consume the next byte of the stream.
                if (version > 0)
                    return new MethodVersion.MethodNotFoundException(reader.ReadUInt16());

                return new MethodVersion.MethodNotFoundException(reader.ReadByte());
            }
        }

        /// <summary>
        /// Like the method-version body, but with a leading byte holding the ChangeInCallContext
        /// value. That makes four bytes in total.
        /// </summary>
        static class CmCallContextChangeVersionNotSupportedExceptionSerializer
        {
            internal static void Serialize(
                CmCallContextChangeVersionNotSupportedException e,
                PlasticBinaryWriter writer)
            {
                // The enum is narrowed to a byte, so its values must fit in 0–255 to round-trip
                // through the cast back in Deserialize.
                writer.WriteByte((byte)e.Type);
                writer.WriteByte(e.MinVersionSupported);
                writer.WriteByte(e.MaxVersionSupported);
                writer.WriteByte(e.VersionNotSupported);
            }

            internal static CmCallContextChangeVersionNotSupportedException Deserialize(PlasticBinaryReader reader)
            {
                var type = (ChangeInCallContext)reader.ReadByte();
                byte minVersion = reader.ReadByte();
                byte maxVersion = reader.ReadByte();
                byte versionNotSupported = reader.ReadByte();

                return new CmCallContextChangeVersionNotSupportedException(
                    type, minVersion, maxVersion, versionNotSupported);
            }
        }

        /// <summary>
        /// The body is three bytes: minimum, maximum, and the unsupported message version. The
        /// layout is identical to the method-version body, but the two are distinguished only by
        /// their tag.
        /// </summary>
        static class CmCallContextMessageVersionNotSupportedExceptionSerializer
        {
            internal static void Serialize(
                CmCallContextMessageVersionNotSupportedException e,
                PlasticBinaryWriter writer)
            {
                writer.WriteByte(e.MinVersionSupported);
                writer.WriteByte(e.MaxVersionSupported);
                writer.WriteByte(e.VersionNotSupported);
            }

            internal static CmCallContextMessageVersionNotSupportedException Deserialize(PlasticBinaryReader reader)
            {
                byte minVersion = reader.ReadByte();
                byte maxVersion = reader.ReadByte();
                byte versionNotSupported = reader.ReadByte();

                return new CmCallContextMessageVersionNotSupportedException(
                    minVersion, maxVersion, versionNotSupported);
            }
        }

        /// <summary>
        /// Shared body for CmException tags that carry no extra fields. It is the message key
        /// string, then an Int16 count, then that many strings.
        /// </summary>
        static class BaseCmExceptionSerializer
        {
            internal static void Serialize(
                CmException e,
                PlasticBinaryWriter writer)
            {
                writer.WriteString(e.KeyMessage);

                // Arguments are sent as strings via ToString, so the receiver gets string values
                // regardless of their original types.
                object[] args = e.GetExceptionArgsForSerialization();

                // A null argument array is encoded as count 0. The reader turns a count of 0 back
                // into a null list, not an empty one.
                if (args == null)
                {
                    writer.WriteInt16(0);
                    return;
                }

                writer.WriteInt16((short)args.Length);
                for (int i = 0; i < args.Length; i++)
                {
                    writer.WriteString(args[i].ToString());
                }
            }

            /// <summary>
            /// Reverses Serialize. With a zero count, both paramList and defaultMessage stay null
            /// and nothing more is read. Otherwise the strings read are handed to two CmException
            /// helpers: one derives the default message from them and the other yields the argument
            /// list passed to the constructor.
            /// </summary>
            internal static void Deserialize(
                PlasticBinaryReader reader,
                out string messageId,
                out object[] paramList,
                out string defaultMessage)
            {
                messageId = reader.ReadString();
                paramList = null;
                defaultMessage = null;

                short paramListLength = reader.ReadInt16();

                if (paramListLength == 0)
                    return;

                paramList = new object[paramListLength];

                for (int i = 0; i < paramListLength; i++)
                    paramList[i] = reader.ReadString();

                // The default message is derived from the raw list before paramList is replaced.
                // Swapping these two lines would feed the already-processed list to the first
                // helper.
                defaultMessage = CmException.GetDefaultMessageFromSerializationArgs(paramList);
                paramList = CmException.GetExceptionArgsFromSerializationArgs(paramList);
            }
        }

        /// <summary>
        /// The item id travels as its string form and is handed back to the constructor as a
        /// string. It is followed by the two conflicting paths.
        /// </summary>
        static class CmItemLoadedTwiceOnTreeExceptionSerializer
        {
            internal static void Serialize(CmItemLoadedTwiceOnTreeException e, PlasticBinaryWriter writer)
            {
                writer.WriteString(e.ItemId.ToString());
                writer.WriteString(e.PathInConflict1);
                writer.WriteString(e.PathInConflict2);
            }

            internal static CmItemLoadedTwiceOnTreeException Deserialize(PlasticBinaryReader reader)
            {
                string itemId = reader.ReadString();
                string path1 = reader.ReadString();
                string path2 = reader.ReadString();

                return new CmItemLoadedTwiceOnTreeException(itemId, path1, path2);
            }
        }

        /// <summary>
        /// The body is two Int64 values (revision id, then changeset id) followed by the two
        /// conflicting paths. Deserialize must keep that order.
        /// </summary>
        static class CmRevisionLoadedTwiceOnTreeExceptionSerializer
        {
            internal static void Serialize(CmRevisionLoadedTwiceOnTreeException e, PlasticBinaryWriter writer)
            {
                writer.WriteInt64(e.RevId);
                writer.WriteInt64(e.ChangesetId);
                writer.WriteString(e.PathInConflict1);
                writer.WriteString(e.PathInConflict2);
            }

            internal static CmRevisionLoadedTwiceOnTreeException Deserialize(PlasticBinaryReader reader)
            {
                long revId = reader.ReadInt64();
                long changesetId = reader.ReadInt64();
                string path1 = reader.ReadString();
                string path2 = reader.ReadString();

                return new CmRevisionLoadedTwiceOnTreeException(revId, changesetId, path1, path2);
            }
        }

        /// <summary>
        /// The body is the message key, permissions and description strings, then the repository id
        /// as two UInt32 values: Id first, ModuleId second. These are recombined into a RepId on
        /// read.
        /// </summary>
        static class CmSecurityAclExceptionSerializer
        {
            internal static void Serialize(CmSecurityAclException e, PlasticBinaryWriter writer)
            {
                writer.WriteString(e.KeyMessage);
                writer.WriteString(e.Permissions);
                writer.WriteString(e.SOTDescription);
                writer.WriteUInt32(e.RepId.Id);
                writer.WriteUInt32(e.RepId.ModuleId);
            }

            internal static CmSecurityAclException Deserialize(PlasticBinaryReader reader)
            {
                string messageId = reader.ReadString();
                string permissions = reader.ReadString();
                string sotDescription = reader.ReadString();
                uint repId = reader.ReadUInt32();
                uint repModuleId = reader.ReadUInt32();

                return new CmSecurityAclException(messageId, permissions, sotDescription, new RepId(repId, repModuleId));
            }
        }

        /// <summary>
        /// Uses the same wire layout as the ACL serializer: Serialize delegates to it, and
        /// Deserialize reads the same five fields into a CmSecurityAclException.
        /// </summary>
        static class CmPathSecurityExceptionSerializer
        {
            internal static void Serialize(CmSecurityAclException e, PlasticBinaryWriter writer)
            {
                CmSecurityAclExceptionSerializer.Serialize(e, writer);
            }

            internal static CmSecurityAclException Deserialize(PlasticBinaryReader reader)
            {
                string messageId = reader.ReadString();
                string permissions = reader.ReadString();
                string sotDescription = reader.ReadString();
                uint repId = reader.ReadUInt32();
                uint repModuleId = reader.ReadUInt32();

                return new CmSecurityAclException(messageId, permissions, sotDescription, new RepId(repId, repModuleId));
            }
        }

        /// <summary>
        /// Both working modes are sent as single bytes, client first and server second.
        /// SEIDWorkingMode values must therefore stay within a byte.
        /// </summary>
        static class CmAuthenticationMismatchExceptionSerializer
        {
            internal static void Serialize(CmAuthenticationMismatchException e, PlasticBinaryWriter writer)
            {
                writer.WriteByte((byte)e.ClientWorkingMode);
                writer.WriteByte((byte)e.ServerWorkingMode);
            }

            internal static CmAuthenticationMismatchException Deserialize(PlasticBinaryReader reader)
            {
                SEIDWorkingMode clientWorkingMode = (SEIDWorkingMode)reader.ReadByte();
                SEIDWorkingMode serverWorkingMode = (SEIDWorkingMode)reader.ReadByte();

                return new CmAuthenticationMismatchException(clientWorkingMode, serverWorkingMode);
            }
        }

        /// <summary>
        /// The writer sends the first two exception arguments as strings. The reader treats them as
        /// the message id and the source path. The argument array therefore needs at least two
        /// entries, and a non-string entry is written via `as string` as null.
        /// </summary>
        static class CmMergeNeededExceptionSerializer
        {
            internal static void Serialize(CmMergeNeededException e, PlasticBinaryWriter writer)
            {
                object[] args = e.GetExceptionArguments();

                writer.WriteString(args[0] as string);
                writer.WriteString(args[1] as string);
            }

            internal static CmMergeNeededException Deserialize(PlasticBinaryReader reader)
            {
                string messageId = reader.ReadString();
                string sourcePath = reader.ReadString();

                return new CmMergeNeededException(messageId, sourcePath);
            }
        }

        /// <summary>
        /// The body nests a complete serialized inner exception, produced by
        /// ExceptionSerialization, followed by a one-element MergeConflictArray holding the
        /// conflict. The inner exception must be fully read before the array.
        /// </summary>
        static class CmConflictCannotBeResolvedExceptionSerializer
        {
            internal static void Serialize(CmConflictCannotBeResolvedException e, PlasticBinaryWriter writer)
            {
                ExceptionSerialization.SerializeException(e.InnerException, writer);

                new MergeConflictArray() { e.Conflict }.Serialize(writer);
            }

            internal static CmConflictCannotBeResolvedException Deserialize(PlasticBinaryReader reader)
            {
                Exception inner = ExceptionSerialization.DeserializeException(reader);

                MergeConflictArray mergeConflicts = new MergeConflictArray();
                mergeConflicts.Deserialize(reader);

                // Only the first array element is used. Because of `as`, an element that is not a
                // DirectoryConflict yields a null conflict rather than an error.
                return new CmConflictCannotBeResolvedException(
                    inner, mergeConflicts.Data[0] as DirectoryConflict);
            }
        }

        /// <summary>
        /// The body is the authentication message string followed by the certificate info. The
        /// certificate's layout is owned by InstallServerCertificateMessage, so changes there also
        /// change this exception's wire format.
        /// </summary>
        static class CmServerCertificateExceptionSerializer
        {
            internal static void Serialize(CmServerCertificateException e, PlasticBinaryWriter writer)
            {
                writer.WriteString(e.AuthExceptionMessage);
                InstallServerCertificateMessage.SerializePlasticCertInfo(e.Certificate, writer);
            }

            internal static CmServerCertificateException Deserialize(PlasticBinaryReader reader)
            {
                string authExceptionMessage = reader.ReadString();
                PlasticCertInfo plasticCert =
                    InstallServerCertificateMessage.DeserializePlasticCertInfo(reader);

                return new CmServerCertificateException(plasticCert, authExceptionMessage);
            }
        }

        /// <summary>
        /// The body is a single string holding the organization.
        /// </summary>
        static class CmOrganizationMigratedExceptionSerializer
        {
            internal static void Serialize(CmOrganizationMigratedException e, PlasticBinaryWriter writer)
            {
                writer.WriteString(e.Organization);
            }

            internal static CmOrganizationMigratedException Deserialize(PlasticBinaryReader reader)
            {
                string organization = reader.ReadString();

                return new CmOrganizationMigratedException(organization);
            }
        }

        /// <summary>
        /// A tag byte packs a serializer version in its top three bits and the exception type in
        /// its low five bits.
        /// </summary>
        static class TypeAndVersion
        {
            /// <summary>
            /// Only the type is written; the version argument is not used. The top three bits
            /// therefore stay zero as long as the type value is below 32, which is what the reader
            /// expects.
            /// </summary>
            internal static void SerializeVersionAndType(
                byte version, PlasticExceptionType type, PlasticBinaryWriter writer)
            {
                writer.WriteByte((byte)type);
            }

            internal static PlasticExceptionType DeserializeType(PlasticBinaryReader reader)
            {
                // The byte is split as follows. For 19, 19 >> 5 gives version 0 and 19 & 0x1F
                // gives type 19. For 0x2A (42), 42 >> 5 gives version 1, and reading stops with an
                // exception.
                byte typeAndVersion = reader.ReadByte();

                byte serializerVersion = (byte)(typeAndVersion >> 5);

                // Any nonzero version is rejected, so a peer that sets those bits cannot be read
                // by this code. The message shows the version, not the type.
                if (serializerVersion != 0)
                {
                    throw new Exception(string.Format(
                        "CmExceptionType [{0}] is not supported", serializerVersion));
                }

                // The five-bit mask limits readable types to 0–31. A value outside the enum's
                // defined members still casts, and then matches no case in the dispatch switches.
                return (PlasticExceptionType)(byte)(typeAndVersion & 0x1F);
            }
        }

        /// <summary>
        /// These numbers are the wire tags shared with the peer. Changing an existing value or
        /// reusing one breaks compatibility. New values must stay below 32 to fit the five-bit type
        /// field.
        /// </summary>
        enum PlasticExceptionType : byte
        {
            CmException = 0,
            CmSecurityException = 1,
            CmBeforeTriggerException = 2,
            CmAfterTriggerException = 3,
            CmItemLoadedTwiceOnTreeException = 4,
            CmRevisionLoadedTwiceOnTreeException = 5,
            CmSecurityAclException = 6,
            CmPathSecurityException = 7,
            CmAuthenticationException = 8,
            CmAuthenticationMismatchException = 9,
            CmMergeNeededException = 10,
            CmUserUnknownException = 11,
            CmInvalidPasswordException = 12,
            CmConflictCannotBeResolvedException = 13,
            CmServerCertificateException = 14,
            MethodVersionNotSupportedException = 15,
            MethodNotFoundException = 16,
            CallContextChangeVersionNotSupportedException = 17,
            CmCallContextMessageVersionNotSupportedException = 18,
            CmOrganizationMigratedException = 19,
            CmTokenExpiredException = 20,
            CmOidcStateAuthenticationPendingException = 21,
        }
    }
}
