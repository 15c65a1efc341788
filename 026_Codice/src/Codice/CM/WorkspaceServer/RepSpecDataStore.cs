/*
 * Writes a list of repository specs as an Int16 count followed by each spec's name and server
 * strings; ReadRepSpecs reads them back in the same order. Only Name and Server are stored, so any
 * other property of a spec is left at its default when read back.
 */
using System;
using System.Collections.Generic;

using Codice.CM.Common;
using Codice.CM.Common.Serialization;

namespace Codice.CM.WorkspaceServer
{
    public static class RepSpecDataStore
    {
        public static void WriteRepSpecs(
            PlasticBinaryWriter writer,
            List<RepositorySpec> repSpecs)
        {
            // The count is cast to short, the same width ReadRepSpecs reads.
            writer.WriteInt16((short)repSpecs.Count);

            foreach (RepositorySpec repSpec in repSpecs)
            {
                writer.WriteString(repSpec.Name);
                writer.WriteString(repSpec.Server);
            }
        }

        public static List<RepositorySpec> ReadRepSpecs(
            PlasticBinaryReader reader)
        {
            short repNum = reader.ReadInt16();
            List<RepositorySpec> result =
                new List<RepositorySpec>((int)repNum);

            for (short ii = 0; ii < repNum; ii++)
            {
                RepositorySpec repSpec = new RepositorySpec();
                repSpec.Name = reader.ReadString();
                repSpec.Server = reader.ReadString();

                result.Add(repSpec);
            }

            return result;
        }
    }
}
