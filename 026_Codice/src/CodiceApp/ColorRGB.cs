/*
 * Holds a color as float RGBA channels and converts between those channels and HSL, where hue,
 * saturation and lightness all run from 0 to 1. FromHSLA builds channels from HSL, while the H, S
 * and L properties recompute HSL from the current channels on each read.
 */
using System;

namespace CodiceApp
{
    public class ColorRGB
    {
        public ColorRGB(float r, float g, float b, float a)
        {
            R = r;
            G = g;
            B = b;
            A = a;
        }

        public static ColorRGB FromHSL(float H, float S, float L)
        {
            return ColorRGB.FromHSLA(H, S, L, 1.0f);
        }

        public static ColorRGB FromHSLA(double H, double S, double L, float A)
        {
            // Only alpha above 1 is clamped; negative alpha and H, S or L values outside the range
            // pass through.
            if (A > 1)
                A = 1;

            double r = L, g = L, b = L;
            // v is the largest channel and m below it is the smallest; for example, L=0.5 and S=1
            // give v=1 and m=0.
            double v = (L <= 0.5) ? (L * (1.0 + S)) : (L + S - L * S);
            // v is 0 when L is 0, which leaves r, g and b at L, that is, black.
            if (v > 0)
            {
                double m = L + L - v;
                double sv = (v - m) / v;
                // Scales hue into six 60-degree sextants, and fract is the position inside one.
                // For example, H=0.25 gives 1.5, so sextant 1 with fract 0.5; with v=1 and m=0
                // that yields r=mid2=0.5, g=1, b=0.
                H *= 6.0;
                int sextant = (int)H;
                double fract = H - sextant;
                double vsf = v * sv * fract;
                double mid1 = m + vsf;
                double mid2 = v - vsf;

                switch (sextant)
                {
                    case 0:
                        r = v;
                        g = mid1;
                        b = m;
                        break;
                    case 1:
                        r = mid2;
                        g = v;
                        b = m;
                        break;
                    case 2:
                        r = m;
                        g = v;
                        b = mid1;
                        break;
                    case 3:
                        r = m;
                        g = mid2;
                        b = v;
                        break;
                    case 4:
                        r = mid1;
                        g = m;
                        b = v;
                        break;
                    case 5:
                        r = v;
                        g = m;
                        b = mid2;
                        break;
                }
            }

            return new ColorRGB((float)r, (float)g, (float)b, A);
        }

        public float H
        {
            get
            {
                // Equal channels are grey and get hue 0, which also keeps diff, zero in that case,
                // out of the divisions below.
                if ((R == G) && (G == B))
                {
                    return 0;
                }

                float hue = 0;

                float max = Math.Max(G, R);
                max = Math.Max(B, max);

                float min = Math.Min(G, R);
                min = Math.Min(B, min);

                float diff = max - min;

                // The largest channel picks the base sector (red 0, green 2, blue 4, in 60-degree
                // units); for example, R=1, G=0.5, B=0 gives 0.5*60=30 degrees, returned as
                // 30/360, about 0.083.
                if (R == max)
                {
                    hue = (G - B) / diff;
                }
                else if (G == max)
                {
                    hue = 2 + (B - R) / diff;
                }
                else if (B == max)
                {
                    hue = 4 + (R - G) / diff;
                }

                hue *= 60;

                // Red-max colors with B greater than G give a negative hue, which is wrapped into
                // 0..360 here.
                if (hue < 0)
                {
                    hue += 360;
                }

                return hue / 360f;
            }
        }

        public float S
        {
            get
            {
                float max = Math.Max(G, R);
                max = Math.Max(B, max);

                float min = Math.Min(G, R);
                min = Math.Min(B, min);

                float diff = max - min;

                if (diff == 0)
                    return diff;

                float avg = (max + min) / 2;

                // The denominator depends on which half the lightness falls in; for example, max=1
                // and min=0.5 give avg 0.75, so 0.5/(2-1.5)=1.
                if (avg <= .5)
                    return ((max - min) / (max + min));

                return ((max - min) / (2 - max - min));
            }
        }

        public float L
        {
            get
            {
                float max = Math.Max(G, R);
                max = Math.Max(B, max);

                float min = Math.Min(G, R);
                min = Math.Min(B, min);

                // Lightness is the midpoint between the largest and smallest channel.
                return (max + min) / 2;
            }
        }

        /// <summary>
        /// Plain fields that H, S and L read on every access, so changes show up on the next read.
        /// </summary>
        public float R;
        public float G;
        public float B;
        public float A;
    }
}
