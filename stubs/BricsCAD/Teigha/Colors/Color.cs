// Stand-in for the BricsCAD .NET API (Teigha.Colors): plain in-memory replacement, BricsCAD can't be had here.
using System;
using Teigha.Runtime;

namespace Teigha.Colors
{
    /// <summary>
    /// A colour: by layer, by block, an ACI index (1-255) or a true colour. Immutable; made by the
    /// static From... methods.
    /// </summary>
    public sealed partial class Color : RXObject, IEquatable<Color>
    {
        private ColorMethod colorMethod;
        private short colorIndex;
        private byte red;
        private byte green;
        private byte blue;

        /// <summary>For the stand-in's reflection (drawing files); a new colour is by layer.</summary>
        private Color()
        {
            colorMethod = ColorMethod.ByLayer;
            colorIndex = 256;
        }

        private Color(ColorMethod method, short index, byte red, byte green, byte blue)
        {
            colorMethod = method;
            colorIndex = index;
            this.red = red;
            this.green = green;
            this.blue = blue;
        }

        /// <summary>
        /// A colour from a colour method and an ACI index. With ByAci, index 0 means by block and
        /// 256 by layer; ByLayer and ByBlock ignore the index.
        /// </summary>
        public static Color FromColorIndex(ColorMethod colorMethod, short colorIndex)
        {
            switch (colorMethod)
            {
                case ColorMethod.ByLayer:
                    return new Color(ColorMethod.ByLayer, 256, 0, 0, 0);
                case ColorMethod.ByBlock:
                    return new Color(ColorMethod.ByBlock, 0, 0, 0, 0);
                case ColorMethod.ByAci:
                case ColorMethod.ByPen:
                case ColorMethod.Foreground:
                    if (colorIndex == 0) return new Color(ColorMethod.ByBlock, 0, 0, 0, 0);
                    if (colorIndex == 256) return new Color(ColorMethod.ByLayer, 256, 0, 0, 0);
                    if (colorIndex < 0 || colorIndex > 256)
                        throw new Teigha.Runtime.Exception(ErrorStatus.InvalidInput);
                    AciTable.GetRgb(colorIndex, out byte r, out byte g, out byte b);
                    return new Color(ColorMethod.ByAci, colorIndex, r, g, b);
                case ColorMethod.None:
                    return new Color(ColorMethod.None, 257, 0, 0, 0);
                default:
                    throw new Teigha.Runtime.Exception(ErrorStatus.InvalidInput);
            }
        }

        /// <summary>The ACI index: 1-255, 0 by block, 256 by layer; for a true colour the nearest index.</summary>
        public short ColorIndex => colorIndex;

        /// <summary>The RGB colour shown: the ACI table entry or the true colour (by layer / by block show as ACI 7, white).</summary>
        public System.Drawing.Color ColorValue
        {
            get
            {
                if (colorMethod == ColorMethod.ByAci || colorMethod == ColorMethod.ByColor)
                    return System.Drawing.Color.FromArgb(red, green, blue);
                AciTable.GetRgb(7, out byte r, out byte g, out byte b);
                return System.Drawing.Color.FromArgb(r, g, b);
            }
        }

        public override string ToString()
        {
            switch (colorMethod)
            {
                case ColorMethod.ByLayer: return "BYLAYER";
                case ColorMethod.ByBlock: return "BYBLOCK";
                case ColorMethod.ByColor: return red + "," + green + "," + blue;
                case ColorMethod.None: return "NONE";
                default: return colorIndex.ToString(System.Globalization.CultureInfo.InvariantCulture);
            }
        }

        public bool Equals(Color other) =>
            !ReferenceEquals(other, null) && colorMethod == other.colorMethod && colorIndex == other.colorIndex &&
            red == other.red && green == other.green && blue == other.blue;

        public override bool Equals(object obj) => Equals(obj as Color);

        public override int GetHashCode() => ((int)colorMethod << 24) ^ (colorIndex << 12) ^ (red << 16) ^ (green << 8) ^ blue;
    }
}
