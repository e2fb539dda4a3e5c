// Stand-in for the BricsCAD .NET API (Teigha.Colors): plain in-memory replacement, BricsCAD can't be had here.
using System;

namespace Teigha.Colors
{
    /// <summary>
    /// The 256-entry AutoCAD Color Index (ACI) table, generated from the ACI scheme:
    /// 0 black (by block), 1 red, 2 yellow, 3 green, 4 cyan, 5 blue, 6 magenta, 7 white,
    /// 8 and 9 greys; 10-249 a wheel of 24 hues 15 degrees apart (10 indices per hue: five
    /// brightness levels 255, 165, 127, 76, 38, each full and half saturated); 250-255 greys.
    /// </summary>
    internal static class AciTable
    {
        private static readonly byte[,] rgb = Build();

        /// <summary>The red, green and blue of the index (0-255).</summary>
        internal static void GetRgb(int index, out byte red, out byte green, out byte blue)
        {
            if (index < 0 || index > 255) throw new ArgumentOutOfRangeException(nameof(index));
            red = rgb[index, 0];
            green = rgb[index, 1];
            blue = rgb[index, 2];
        }

        /// <summary>The index 1-255 whose colour lies nearest to the given one.</summary>
        internal static short Nearest(byte red, byte green, byte blue)
        {
            int best = 7;
            int bestDistance = int.MaxValue;
            for (int i = 1; i < 256; i++)
            {
                int dr = rgb[i, 0] - red, dg = rgb[i, 1] - green, db = rgb[i, 2] - blue;
                int d = dr * dr + dg * dg + db * db;
                if (d < bestDistance)
                {
                    bestDistance = d;
                    best = i;
                }
            }
            return (short)best;
        }

        private static byte[,] Build()
        {
            var table = new byte[256, 3];
            void Set(int i, int r, int g, int b)
            {
                table[i, 0] = (byte)r;
                table[i, 1] = (byte)g;
                table[i, 2] = (byte)b;
            }

            Set(0, 0, 0, 0);
            Set(1, 255, 0, 0);
            Set(2, 255, 255, 0);
            Set(3, 0, 255, 0);
            Set(4, 0, 255, 255);
            Set(5, 0, 0, 255);
            Set(6, 255, 0, 255);
            Set(7, 255, 255, 255);
            Set(8, 128, 128, 128);
            Set(9, 192, 192, 192);

            double[] levels = { 255, 165, 127, 76, 38 };
            for (int i = 10; i < 250; i++)
            {
                double hue = (i / 10 - 1) * 15.0;
                int shade = i % 10;
                double value = levels[shade / 2];
                double saturation = shade % 2 == 0 ? 1.0 : 0.5;
                HsvToRgb(hue, saturation, value, out int r, out int g, out int b);
                Set(i, r, g, b);
            }

            int[] greys = { 51, 91, 132, 173, 214, 255 };
            for (int i = 0; i < greys.Length; i++) Set(250 + i, greys[i], greys[i], greys[i]);
            return table;
        }

        /// <summary>HSV (hue in degrees, saturation 0-1, value 0-255) to RGB, components truncated.</summary>
        private static void HsvToRgb(double hue, double saturation, double value, out int r, out int g, out int b)
        {
            int sector = (int)Math.Floor(hue / 60.0) % 6;
            double f = hue / 60.0 - Math.Floor(hue / 60.0);
            int v = (int)value;
            int p = (int)(value * (1.0 - saturation));
            int q = (int)(value * (1.0 - saturation * f));
            int t = (int)(value * (1.0 - saturation * (1.0 - f)));
            switch (sector)
            {
                case 0: r = v; g = t; b = p; break;
                case 1: r = q; g = v; b = p; break;
                case 2: r = p; g = v; b = t; break;
                case 3: r = p; g = q; b = v; break;
                case 4: r = t; g = p; b = v; break;
                default: r = v; g = p; b = q; break;
            }
        }
    }
}
