/*
 * Builds a list of colors that runs from an initial color to a final color in the requested number
 * of steps. A base list of at most 255 opaque colors is interpolated first. Each inner step then
 * picks a base entry by its proportional index, while the first and last slots get the exact input
 * colors.
 */
using System.Collections.Generic;

namespace Codice.CM.Client.Differences.Graphic
{
    public static class ColorGradient
    {
        public static List<ArgbColor> GetGradients(ArgbColor initialColor, ArgbColor finalColor, int steps)
        {
            List<ArgbColor> colorBaseList = CreateColorList(
                steps > MAX_COLORS ? MAX_COLORS : steps, initialColor, finalColor);

            List<ArgbColor> list = new List<ArgbColor>(steps);

            // A single step yields only the final color.
            if (steps == 1)
            {
                list.Add(finalColor);
                return list;
            }

            list.Add(initialColor);

            for (int i = 1; i < steps - 1; i++)
            {
                list.Add(GetColorByIndex(i, colorBaseList, steps));
            }

            list.Add(finalColor);

            return list;
        }

        static ArgbColor GetColorByIndex(int index, List<ArgbColor> colorBaseList, int steps)
        {
            // Scales index/steps onto the base list and rounds; with steps 5 and a 5-entry base
            // list, indices 1, 2 and 3 map to 1, 2 and 2 (0.8, 1.6 and 2.4 rounded).
            int position = (int)System.Math.Round((double)index / (double)steps * (colorBaseList.Count - 1));

            return colorBaseList[position];
        }

        static List<ArgbColor> CreateColorList(
            int totalGradienColors,
            ArgbColor initialColor,
            ArgbColor finalColor)
        {
            List<ArgbColor> list = new List<ArgbColor>(totalGradienColors);

            for (int i = 0; i < totalGradienColors; i++)
            {
                int r = Interpolate(initialColor.R, finalColor.R, i, totalGradienColors);
                int g = Interpolate(initialColor.G, finalColor.G, i, totalGradienColors);
                int b = Interpolate(initialColor.B, finalColor.B, i, totalGradienColors);
                // Alpha is forced to 255, so the alpha of the input colors is not carried into the
                // base list.
                list.Add(new ArgbColor(255, r, g, b));
            }

            return list;
        }

        static int Interpolate(int begin, int end, int step, int maxStep)
        {
            // Integer math truncates toward zero; begin 0, end 255, step 1 and maxStep 5 give 51.
            // Because it divides by maxStep, the last base entry stops one step short of end,
            // which is why the exact final color is appended separately.
            return ((int)(begin + (((end - begin) * step) / maxStep)));
        }

        const int MAX_COLORS = 255;
    }
}
