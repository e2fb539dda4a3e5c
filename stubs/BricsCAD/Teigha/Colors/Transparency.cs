// Stand-in for the BricsCAD .NET API (Teigha.Colors): plain in-memory replacement, BricsCAD can't be had here.
using System;

namespace Teigha.Colors
{
    /// <summary>How a transparency is given.</summary>
    public enum TransparencyMethod
    {
        ByLayer = 0,
        ByBlock = 1,
        ByAlpha = 2,
        ErrorValue = 3
    }

    /// <summary>An entity's transparency: by layer, by block, or an alpha (0 clear to 255 opaque).</summary>
    public partial struct Transparency : IEquatable<Transparency>
    {
        private TransparencyMethod method;
        private byte alpha;

        /// <summary>A transparency by alpha: 0 is fully clear, 255 opaque.</summary>
        public Transparency(byte alpha)
        {
            method = TransparencyMethod.ByAlpha;
            this.alpha = alpha;
        }

        public bool Equals(Transparency other) => method == other.method && alpha == other.alpha;
        public override bool Equals(object obj) => obj is Transparency t && Equals(t);
        public override int GetHashCode() => ((int)method << 8) | alpha;

        public override string ToString() => method == TransparencyMethod.ByAlpha ? "Alpha " + alpha : method.ToString();
    }
}
