/*
 * Carries optional sign-in details: a version byte, a flag, and when present the provider name
 * followed by the sign-in URL.
 */
using System;

using Codice.CM.Common;
using Codice.CM.Common.Serialization;

namespace PlasticPipe.PlasticProtocol.Messages
{
    public class OidcSignInInfoMessage : INetworkMessage
    {
        public byte Version = 0;

        public OidcSignInInfo SignInInfo;

        public void Serialize(PlasticBinaryWriter writer)
        {
            MethodVersion.Serialize(writer, Version);

            // The flag is true when SignInInfo is null, the reverse of the presence flag in
            // StringMessage; a true flag ends the message with no strings after it.
            if (SignInInfo == null)
            {
                writer.WriteBool(true);
                return;
            }

            writer.WriteBool(false);
            writer.WriteString(SignInInfo.ProviderName);
            writer.WriteString(SignInInfo.SignInUrl);
        }

        public void Deserialize(PlasticBinaryReader reader)
        {
            Version = MethodVersion.DeserializeCheckVersionZero(reader);

            if (reader.ReadBoolean())
                return;

            SignInInfo = new OidcSignInInfo();
            SignInInfo.ProviderName = reader.ReadString();
            SignInInfo.SignInUrl = reader.ReadString();
        }
    }
}
