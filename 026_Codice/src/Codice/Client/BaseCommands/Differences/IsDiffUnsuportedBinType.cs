/*
 * Flags binary-file revisions whose extension is supported neither by the preview factory nor by
 * the native image list; any non-binary type returns false.
 */
using Codice.CM.Common;

namespace Codice.Client.BaseCommands.Differences
{
    public static class IsDiffUnsuportedBinType
    {
        public static bool Check(
            IPreviewGeneratorFactory previewGeneratorFactory,
            EnumRevisionType dataType,
            string ext)
        {
            return dataType == EnumRevisionType.enBinaryFile &&
                   !SupportedImageDiffFormats.IsSupportedExtension(ext, previewGeneratorFactory);
        }
    }
}
