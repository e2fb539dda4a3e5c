// Stand-in for the BricsCAD .NET API (Teigha.DatabaseServices): plain in-memory replacement, BricsCAD can't be had here.
using System;
using System.Collections.Generic;
using Teigha.Geometry;

namespace Teigha.DatabaseServices
{
    /// <summary>
    /// Single-line text. Position is the insertion (left baseline) point; AlignmentPoint is the point the text
    /// is justified to when the modes are not left/baseline. There are no fonts here: a character is taken to be
    /// 0.6 × height wide (× WidthFactor) for extents.
    /// </summary>
    public partial class DBText : Entity
    {
        private Point3d position;
        private Point3d alignmentPoint;
        private double height = 0.2;
        private double rotation;
        private double widthFactor = 1.0;
        private string textString = "";
        private ObjectId textStyleId;
        private TextHorizontalMode horizontalMode = TextHorizontalMode.TextLeft;
        private TextVerticalMode verticalMode = TextVerticalMode.TextBase;
        private Vector3d normal = new Vector3d(0, 0, 1);

        public DBText() { }

        public Point3d Position
        {
            get { return position; }
            set { AssertWriteEnabled(); position = value; }
        }

        public Point3d AlignmentPoint
        {
            get { return alignmentPoint; }
            set { AssertWriteEnabled(); alignmentPoint = value; }
        }

        public double Height
        {
            get { return height; }
            set
            {
                AssertWriteEnabled();
                if (value <= 0 || double.IsNaN(value)) throw new Teigha.Runtime.Exception(Teigha.Runtime.ErrorStatus.InvalidInput);
                height = value;
            }
        }

        public double Rotation
        {
            get { return rotation; }
            set { AssertWriteEnabled(); rotation = value; }
        }

        public string TextString
        {
            get { return textString; }
            set { AssertWriteEnabled(); textString = value ?? ""; }
        }

        public ObjectId TextStyleId
        {
            get { return textStyleId; }
            set { AssertWriteEnabled(); textStyleId = value; }
        }

        public TextHorizontalMode HorizontalMode
        {
            get { return horizontalMode; }
            set { AssertWriteEnabled(); horizontalMode = value; }
        }

        public TextVerticalMode VerticalMode
        {
            get { return verticalMode; }
            set { AssertWriteEnabled(); verticalMode = value; }
        }

        /// <summary>Whether the text is placed by its alignment point (any mode other than left/baseline).</summary>
        internal bool IsAligned { get { return horizontalMode != TextHorizontalMode.TextLeft || verticalMode != TextVerticalMode.TextBase; } }

        /// <summary>The four corners of the text box in world coordinates.</summary>
        internal V3[] Corners()
        {
            double w = Math.Max(1, textString.Length) * 0.6 * height * widthFactor;
            double h = height;
            double x0 = 0, y0 = 0;
            if (IsAligned)
            {
                switch (horizontalMode)
                {
                    case TextHorizontalMode.TextCenter:
                    case TextHorizontalMode.TextMid: x0 = -w / 2; break;
                    case TextHorizontalMode.TextRight: x0 = -w; break;
                    case TextHorizontalMode.TextAlign:
                    case TextHorizontalMode.TextFit:
                        // Fitted between Position and AlignmentPoint.
                        w = Math.Max(V3.Of(position).Dist(V3.Of(alignmentPoint)), 1e-9);
                        x0 = -w;
                        break;
                }
                switch (verticalMode)
                {
                    case TextVerticalMode.TextBottom: y0 = 0; break;
                    case TextVerticalMode.TextVerticalMid: y0 = -h / 2; break;
                    case TextVerticalMode.TextTop: y0 = -h; break;
                }
                if (horizontalMode == TextHorizontalMode.TextMid && verticalMode == TextVerticalMode.TextBase) y0 = -h / 2;
            }
            V3 o = V3.Of(IsAligned ? alignmentPoint : position);
            V3 n = V3.Of(normal);
            V3 dx = Ocs.Direction(n, rotation);
            V3 dy = n.Unit.Cross(dx);
            return new[]
            {
                o + dx * x0 + dy * y0,
                o + dx * (x0 + w) + dy * y0,
                o + dx * (x0 + w) + dy * (y0 + h),
                o + dx * x0 + dy * (y0 + h)
            };
        }

        internal override void AddExtents(ref Box box, Aff xf)
        {
            foreach (var c in Corners()) box.Add(xf.Point(c));
        }

        internal override List<Seg> OutlineSegments()
        {
            var segs = new List<Seg>();
            LineSeg.AddLoop(segs, Corners());
            return segs;
        }

        internal override void TransformCore(Aff a)
        {
            V3 n = V3.Of(normal);
            double scale = a.PlanarScale(n);
            position = a.Point(V3.Of(position)).P;
            alignmentPoint = a.Point(V3.Of(alignmentPoint)).P;
            rotation = Ocs.TransformAngle(a, n, rotation, out V3 nn);
            normal = nn.V;
            height *= scale;
        }
    }
}
