/*
 * Holds three static extension lists, each entry lowercase with a leading dot, with no lookup
 * logic of its own. The lists overlap: ".png" appears in all three, while ".webp" appears only in
 * the Avalonia list.
 */
namespace Codice.Client.Common
{
    public static class NativeImageFormats
    {
        public static string[] MAC_EXTENSIONS =
        {
            ".pic", ".pct", ".pict", ".sgi", ".tpic", ".8bps", ".dds", ".pvr", ".mpo", ".pam", ".pfm", ".ico", ".exr",
            ".ppm", ".pgm", ".pbm", ".hdr", ".rgb", ".sgi", ".atx", ".targa", ".tga", ".cur", ".psb", ".icns", ".bmp",
            ".iiq", ".orf", ".mrw", ".rwl", ".rw2", ".raw", ".raf", ".crw", ".heif", ".heic", ".avci", ".ktx", ".astc",
            ".j2c", ".j2k", ".jpf", ".jp2", ".efx", ".jfax", ".jfx", ".g3", ".fax", ".tiff", ".dcr", ".erf", ".arw",
            ".sr2", ".srf", ".srw", ".pef", ".nrw", ".nef", ".3fr", ".fff", ".mos", ".cr3", ".cr2", ".dxo", ".dng",
            ".tif", ".gif", ".png", ".jps", ".jfif", ".jpe", ".jpeg", ".jpg", ".psd"
        };

        /// <summary>
        /// These arrays are public and writable, so any caller can change the entries every other
        /// user sees.
        /// </summary>
        public static string[] SUPPORTED_EXTENSIONS =
        {
            ".bmp", ".gif", ".jpg", ".jpeg", ".jpe", ".jif", ".jfif", ".jfi", ".png", ".tiff", ".tif"
        };

        public static string[] AVALONIA_SUPPORTED_EXTENSIONS =
        {
            ".bmp", ".gif", ".heif", ".ico", ".jpg", ".jpeg", ".png", ".wbmp", ".webp",
        };
    }
}
