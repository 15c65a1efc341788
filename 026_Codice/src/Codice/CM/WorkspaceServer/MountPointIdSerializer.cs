/*
 * Stores a MountPointId as a UInt16 chain length followed by the GUIDs from the root down to the
 * innermost xlink mount; a null id is a length of 0. Deserialize rebuilds the chain starting from
 * the root and wraps each following GUID with BuildForXlink, using the previous result as its
 * parent.
 */
using System;
using System.Collections.Generic;

using Codice.Client.Commands.Mount;
using Codice.CM.Common.Serialization;

namespace Codice.CM.WorkspaceServer
{
    public static class MountPointIdSerializer
    {
        public static MountPointId Deserialize(PlasticBinaryReader reader)
        {
            ushort mountLength = reader.ReadUInt16();

            if (mountLength == 0)
                return null;

            MountPointId result = MountPointId.BuildRootFromSerialization(
                SerializedObjectManager.DeserializeGUID(reader));

            // The loop starts at 1 because the root GUID has already been read.
            for (int i = 1; i < mountLength; i++)
            {
                result = MountPointId.BuildForXlink(
                    SerializedObjectManager.DeserializeGUID(reader),
                    result);
            }

            return result;
        }

        public static void Serialize(
            MountPointId mountId,
            PlasticBinaryWriter writer)
        {
            if (mountId == null)
            {
                writer.WriteUInt16(0);
                return;
            }

            // A root id is written as a count of 1 followed by its GUID.
            if (mountId.IsRoot)
            {
                writer.WriteUInt16(1);
                SerializedObjectManager.SerializeGUID(
                    mountId.Id, writer);
                return;
            }

            // Walking Parent goes from leaf to root, and the stack reverses that order. Example:
            // leaf C under B under root A pushes C, B, A, writes 3, then writes A, B, C.
            Stack<Guid> mounts = new Stack<Guid>();

            while (mountId != null)
            {
                mounts.Push(mountId.Id);

                mountId = mountId.Parent;
            }

            writer.WriteUInt16((ushort)mounts.Count);

            while (mounts.Count > 0)
                SerializedObjectManager.SerializeGUID(
                    mounts.Pop(), writer);
        }
    }
}
