using System;

using Codice.CM.Common;
using Codice.CM.Common.Serialization;

namespace PlasticPipe.PlasticProtocol.Messages.Serialization
{
    /// <summary>
    /// Errors on the wire. An error reply starts with a code byte whose top bit is set (a
    /// successful reply starts with its message's version byte, below 0x80), then the
    /// exception as PlasticExceptionSerialization writes it. An exception that is no CmException
    /// travels as a CmException with its message as the key.
    /// </summary>
    public static class ExceptionSerialization
    {
        public static void SerializeErrorResponse(
            Exception e, byte protocolVersion, PlasticBinaryWriter writer)
        {
            writer.WriteByte(ERROR_RESPONSE_CODE);

            if (IsProtocolException(e))
            {
                PlasticExceptionSerialization.SerializePlasticProtocolException(
                    e, protocolVersion, writer);
                return;
            }

            SerializeException(e, writer);
        }

        public static Exception DeserializeErrorResponse(
            byte responseCode, byte protocolVersion, PlasticBinaryReader reader)
        {
            return PlasticExceptionSerialization.DeserializePlasticException(
                reader, protocolVersion);
        }

        public static void SerializeException(Exception e, PlasticBinaryWriter writer)
        {
            CmException cmException = e as CmException;

            if (cmException == null)
                cmException = new CmException(e.Message);

            PlasticExceptionSerialization.SerializeCmException(cmException, writer);
        }

        public static Exception DeserializeException(PlasticBinaryReader reader)
        {
            return PlasticExceptionSerialization.DeserializeCmException(reader);
        }

        static bool IsProtocolException(Exception e)
        {
            return e is MethodVersion.MethodVersionNotSupportedException
                || e is MethodVersion.MethodNotFoundException
                || e is CmCallContextChangeVersionNotSupportedException
                || e is CmCallContextMessageVersionNotSupportedException;
        }

        const byte ERROR_RESPONSE_CODE = 0x80;
    }
}
