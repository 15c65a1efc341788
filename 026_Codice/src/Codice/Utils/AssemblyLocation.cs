/*
 * Resolves an assembly's file path, its directory, and that directory's parent, with each method
 * built on the one below it.
 */
using System;
using System.IO;
using System.Reflection;

namespace Codice.Utils
{
    public class AssemblyLocation
    {
        public static string GetAssemblyParentDirectory(Assembly assembly)
        {
            return Directory.GetParent(GetAssemblyDirectory(assembly)).FullName;
        }

        public static string GetAssemblyDirectory(Assembly assembly)
        {
            return Path.GetDirectoryName(GetAssemblyLocation(assembly));
        }

        public static string GetAssemblyLocation(Assembly assembly)
        {
            // Uses the escaped code base only when it parses as an absolute file URI, and returns
            // that URI's local path; a null, unparsable or non-file code base falls back to
            // Location.
            string uriInput = assembly.EscapedCodeBase;
            if (uriInput == null)
                return assembly.Location;

            Uri uri;
            if (!Uri.TryCreate(uriInput, UriKind.Absolute, out uri))
                return assembly.Location;

            if (uri.IsFile)
                return uri.LocalPath;

            return assembly.Location;
        }
    }
}
