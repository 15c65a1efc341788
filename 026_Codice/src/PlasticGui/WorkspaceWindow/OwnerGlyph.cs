/*
 * Derives an owner badge from a text: a color chosen by the text's hash from a fixed 12-entry
 * palette, and its first character in uppercase.
 */
using System;
using System.Collections.Generic;

using Codice.CM.Client.Differences.Graphic;

namespace PlasticGui.WorkspaceWindow
{
    public static class OwnerGlyph
    {
        public static ArgbColor GetColor(string text)
        {
            // Null or empty text always maps to the first palette color, and GetInitialChar
            // returns "?" for the same input.
            if (string.IsNullOrEmpty(text))
                return mColors[0];

            // For example, a hash of 27 gives 27 % 12 = 3, which picks the fourth color.
            int iColorId = Math.Abs(text.GetHashCode()) % mColors.Count;
            return mColors[iColorId];
        }

        public static string GetInitialChar(string text)
        {
            if (string.IsNullOrEmpty(text))
                return "?";

            // Only the first character is taken, uppercased with the current culture.
            return text.Substring(0, 1).ToUpper();
        }

        static List<ArgbColor> mColors = new List<ArgbColor> {
            new ArgbColor(0xff, 0x79, 0x86, 0xcb),
            new ArgbColor(0xff, 0xf0, 0x62, 0x92),
            new ArgbColor(0xff, 0x5e, 0x97, 0xf6),
            new ArgbColor(0xff, 0xba, 0x68, 0xc8),
            new ArgbColor(0xff, 0xff, 0x8a, 0x65),
            new ArgbColor(0xff, 0xf6, 0xbf, 0x26),
            new ArgbColor(0xff, 0x4d, 0xb6, 0xac),
            new ArgbColor(0xff, 0xae, 0xd5, 0x81),
            new ArgbColor(0xff, 0x4d, 0xd0, 0xe1),
            new ArgbColor(0xff, 0x90, 0xa4, 0xae),
            new ArgbColor(0xff, 0xe0, 0x60, 0x55),
            new ArgbColor(0xff, 0x9f, 0xa8, 0xda)
        };
    }
}
