// Stand-in for the BricsCAD .NET API (Teigha.Colors): plain in-memory replacement, BricsCAD can't be had here.
using System;

namespace Teigha.Colors
{
    /// <summary>A colour as entities carry it: a method plus an ACI index or an RGB value.</summary>
    public partial struct EntityColor : IEquatable<EntityColor>
    {
        private ColorMethod colorMethod;
        private short colorIndex;
        private byte red;
        private byte green;
        private byte blue;

        /// <summary>A true colour.</summary>
        public EntityColor(byte red, byte green, byte blue)
        {
            colorMethod = ColorMethod.ByColor;
            colorIndex = AciTable.Nearest(red, green, blue);
            this.red = red;
            this.green = green;
            this.blue = blue;
        }

        public bool Equals(EntityColor other) =>
            colorMethod == other.colorMethod && colorIndex == other.colorIndex && red == other.red && green == other.green && blue == other.blue;

        public override bool Equals(object obj) => obj is EntityColor c && Equals(c);
        public override int GetHashCode() => ((int)colorMethod << 24) ^ (colorIndex << 12) ^ (red << 16) ^ (green << 8) ^ blue;

        public override string ToString() =>
            colorMethod == ColorMethod.ByColor ? red + "," + green + "," + blue : colorMethod + ":" + colorIndex;
    }
}
