/*
 * Hands out default colours in rotation from a fixed five-colour palette. A single static index is
 * shared by all callers, so the sixth call returns the first colour again.
 */
using CodiceApp;

namespace PlasticGui.WorkspaceWindow.BranchExplorer
{
    public class DefaultColorProvider
    {
        public static ColorRGB GetDefaultColor()
        {
            // The entry is read before the index moves on, and the wrap check keeps the index
            // inside the array for the next call.
            ColorRGB result = mDefaultColors[index++];

            if (index >= mDefaultColors.Length)
                index = 0;

            return result;
        }

        /// <summary>
        /// Scales 0–255 channel values to 0–1 floats with full opacity. For example, 0x80 becomes
        /// 128/255, about 0.502.
        /// </summary>
        static ColorRGB GetColorFromRGB(int r, int g, int b)
        {
            return new ColorRGB(r / 255f, g / 255f, b / 255f, 1.0f);
        }

        static int index = 0;

        static readonly ColorRGB[] mDefaultColors = new ColorRGB[]
            {
                GetColorFromRGB(0xff, 0x80, 0x00),
                GetColorFromRGB(0xc0, 0x32, 0x4f),
                GetColorFromRGB(0xb6, 0x32, 0xc0),
                GetColorFromRGB(0x34, 0x5f, 0xbc),
                GetColorFromRGB(0xa2, 0xf5, 0x05)
            };
    }
}
