/*
 * Converts mount point ids to and from a string of GUIDs joined with '.', ordered root first and
 * then each xlink down the chain. A root alone is written as its single GUID. Parse rebuilds the
 * chain through MountPointId's factory methods, so the first segment must be one of the two root
 * GUIDs.
 */
using System;
using System.Collections.Generic;

namespace Codice.Client.Commands.Mount
{
    public static class MountPointIdParser
    {
        public static string GetString(MountPointId mountId)
        {
            if (mountId == null)
                return string.Empty;

            if (mountId.Parent == null)
                return mountId.Id.ToString();

            // Walking parents yields GUIDs leaf first; the stack reverses them, because
            // Stack.ToArray returns the most recently pushed item first.
            Stack<string> parts = new Stack<string>();
            while (mountId != null)
            {
                parts.Push(mountId.Id.ToString());
                mountId = mountId.Parent;
            }

            return string.Join(".", parts.ToArray());
        }

        public static MountPointId Parse(string mountIdStr)
        {
            if (string.IsNullOrEmpty(mountIdStr))
                return null;

            string[] parts = mountIdStr.Split('.');

            // A malformed segment makes new Guid throw FormatException, and an unrecognized root
            // GUID makes BuildRootFromSerialization throw NotSupportedException.
            MountPointId result = MountPointId.BuildRootFromSerialization(
                new Guid(parts[0]));

            for (int i = 1; i < parts.Length; i++)
                result = MountPointId.BuildForXlink(new Guid(parts[i]), result);

            return result;
        }
    }
}
