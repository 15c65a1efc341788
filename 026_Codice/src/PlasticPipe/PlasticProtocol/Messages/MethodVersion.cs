/*
 * Provides the version byte that starts every message body and the checks that decide which
 * versions a reader accepts. Serialize writes the byte as is. Each Deserialize variant reads one
 * byte and either returns it or throws MethodVersionNotSupportedException carrying the accepted
 * range and the byte seen. That exception's message can name the method once SetMethod is called,
 * and MethodNotFoundException reports an unknown method number.
 */
using Codice.CM.Common;
using Codice.CM.Common.Serialization;

namespace PlasticPipe.PlasticProtocol.Messages
{
    public class MethodVersion
    {
        public static void Serialize(PlasticBinaryWriter writer, byte version)
        {
            writer.WriteByte(version);
        }

        public static byte DeserializeCheckVersionZero(PlasticBinaryReader reader)
        {
            byte version = reader.ReadByte();
            if (version != 0)
                throw new MethodVersionNotSupportedException(0, 0, version);
            return version;
        }

        public static byte DeserializeCheckVersionOne(PlasticBinaryReader reader)
        {
            byte version = reader.ReadByte();
            if (version != 1)
                throw new MethodVersionNotSupportedException(1, 1, version);
            return version;
        }

        public static byte DeserializeCheckVersionZeroOrOne(PlasticBinaryReader reader)
        {
            byte version = reader.ReadByte();
            if (version == 0 || version == 1)
            {
                return version;
            }
            throw new MethodVersionNotSupportedException(0, 1, version);
        }

        /// <summary>
        /// General range check, inclusive at both ends: with min 0 and max 2, a byte of 2 is
        /// returned and a byte of 3 throws with (0, 2, 3).
        /// </summary>
        public static byte DeserializedCheckVersion(PlasticBinaryReader reader, byte minSupportedVersion, byte maxSupportedVersion)
        {
            byte version = reader.ReadByte();
            if (version >= minSupportedVersion && version <= maxSupportedVersion)
            {
                return version;
            }
            throw new MethodVersionNotSupportedException(minSupportedVersion, maxSupportedVersion, version);
        }

        public class MethodVersionNotSupportedException : System.Exception
        {
            public readonly byte MinVersionSupported;
            public readonly byte MaxVersionSupported;
            public readonly byte VersionNotSupported;

            public MethodVersionNotSupportedException(byte minVersionSupported, byte maxVersionSupported, byte versionNotSupported)
            {
                MinVersionSupported = minVersionSupported;
                MaxVersionSupported = maxVersionSupported;
                VersionNotSupported = versionNotSupported;
            }

            /// <summary>
            /// Computed on each access, so a method set after construction still shows up; while
            /// mMethod is PlasticMethods.Unknow the text omits the method name.
            /// </summary>
            public override string Message =>
                (mMethod == PlasticMethods.Unknow) ?
                string.Format("The method version {0} is not supported. Minimum supported version {1}. Maximum supported version {2}.",
                    VersionNotSupported, MinVersionSupported, MaxVersionSupported) :
                string.Format("The version {0} is not supported for method {1}. Minimum supported version {2}. Maximum supported version {3}.",
                    VersionNotSupported, mMethod, MinVersionSupported, MaxVersionSupported);

            public void SetMethod(PlasticMethods method)
            {
                mMethod = method;
            }

            /// <summary>
            /// Volatile so a value stored by SetMethod on one thread is seen when Message is read
            /// on another.
            /// </summary>
            volatile PlasticMethods mMethod = PlasticMethods.Unknow;
        }

        public class MethodNotFoundException : System.Exception
        {
            public readonly ushort MethodNotFound;

            public MethodNotFoundException(ushort method)
            {
                MethodNotFound = method;
            }

            /// <summary>
            /// The raw number is cast to PlasticMethods for display; a value with no matching
            /// member formats as its number.
            /// </summary>
            public override string Message => string.Format("The method {0} is not supported.", (PlasticMethods)MethodNotFound);
        }
    }
}
