/*
 * Decides whether a path or an extension can be shown as an image diff. The preview generator
 * factory is asked first, and then the platform's native image extension list is checked.
 */
using System;
using System.IO;

using Codice.Client.Common;
using Codice.Utils;

namespace Codice.Client.BaseCommands.Differences
{
    public static class SupportedImageDiffFormats
    {
        public static bool IsSupported(string path, IPreviewGeneratorFactory previewGeneratorFactory)
        {
            if (string.IsNullOrEmpty(path))
                return false;

            // Path.GetExtension keeps the leading dot, so "photo.PNG" yields ".PNG", and that
            // dotted form is what both checks receive.
            string extension = Path.GetExtension(path).Trim();
            return IsSupportedExtension(extension, previewGeneratorFactory);
        }

        public static bool IsSupportedExtension(string extension, IPreviewGeneratorFactory previewGeneratorFactory)
        {
            if (string.IsNullOrEmpty(extension))
                return false;

            if (previewGeneratorFactory.IsSupportedExtension(extension))
                return true;

            foreach (string format in GetSupportedExtensions())
            {
                // Case is ignored, so ".PNG" and ".png" are treated alike.
                if (extension.Equals(format, StringComparison.InvariantCultureIgnoreCase))
                {
                    return true;
                }
            }
            return false;
        }

        public static string[] GetSupportedExtensions()
        {
            // Mac checks its own extension list instead of the general one.
            if (PlatformIdentifier.IsMac())
                return NativeImageFormats.MAC_EXTENSIONS;

            return NativeImageFormats.SUPPORTED_EXTENSIONS;
        }
    }
}
