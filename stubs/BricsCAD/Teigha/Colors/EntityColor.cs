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

        /// <summary>A colour by method and ACI index (by layer 256, by block 0).</summary>
        public EntityColor(ColorMethod colorMethod, short colorIndex)
        {
            this.colorMethod = colorMethod;
            this.colorIndex = colorMethod == ColorMethod.ByLayer ? (short)256 : colorMethod == ColorMethod.ByBlock ? (short)0 : colorIndex;
            red = green = blue = 0;
            if (colorMethod == ColorMethod.ByAci && colorIndex >= 1 && colorIndex <= 255)
                AciTable.GetRgb(colorIndex, out red, out green, out blue);
        }

        public ColorMethod ColorMethod => colorMethod;
        public short ColorIndex => colorIndex;
        public byte Red => red;
        public byte Green => green;
        public byte Blue => blue;

        public bool IsByLayer => colorMethod == ColorMethod.ByLayer;
        public bool IsByBlock => colorMethod == ColorMethod.ByBlock;
        public bool IsByAci => colorMethod == ColorMethod.ByAci;
        public bool IsByColor => colorMethod == ColorMethod.ByColor;

        public bool Equals(EntityColor other) =>
            colorMethod == other.colorMethod && colorIndex == other.colorIndex && red == other.red && green == other.green && blue == other.blue;

        public override bool Equals(object obj) => obj is EntityColor c && Equals(c);
        public override int GetHashCode() => ((int)colorMethod << 24) ^ (colorIndex << 12) ^ (red << 16) ^ (green << 8) ^ blue;
        public static bool operator ==(EntityColor a, EntityColor b) => a.Equals(b);
        public static bool operator !=(EntityColor a, EntityColor b) => !a.Equals(b);

        public override string ToString() =>
            colorMethod == ColorMethod.ByColor ? red + "," + green + "," + blue : colorMethod + ":" + colorIndex;
    }
}
