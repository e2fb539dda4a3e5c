// Stand-in for the BricsCAD .NET API (Teigha.DatabaseServices): plain in-memory replacement, BricsCAD can't be had here.
using System;
using System.Collections.Generic;
using Teigha.Geometry;
using Teigha.Runtime;

namespace Teigha.DatabaseServices
{
    /// <summary>
    /// Multileader: leaders made of leader lines (each a vertex list from the arrow end to the landing) and an
    /// MText content. The MText is held as plain data: the MText getter hands out a new copy, so an edited text
    /// takes effect only when it is assigned back. Until a text is given a location of its own, it sits at the
    /// last vertex of the first leader line.
    /// </summary>
    public partial class MLeader : Entity
    {
        internal sealed class LeaderLine
        {
            internal int LeaderIndex;
            internal int LineIndex;
            internal List<Point3d> Vertices = new List<Point3d>();
        }

        private List<int> leaderIndexes = new List<int>();
        private List<LeaderLine> leaderLines = new List<LeaderLine>();
        private int nextLeaderIndex;
        private int nextLineIndex;
        private ContentType contentType = ContentType.MTextContent;
        private ObjectId mleaderStyle;
        private TextAlignmentType textAlignmentType = TextAlignmentType.LeftAlignment;
        private double textHeight = 0.18;

        private bool hasText;
        private bool textLocationSet;
        private string textContents = "";
        private Point3d textLocation;
        private double textTextHeight = 0.18;
        private double textWidth;
        private double textRotation;
        private AttachmentPoint textAttachment = AttachmentPoint.TopLeft;
        private ObjectId textStyleId;

        public MLeader() { }

        private LeaderLine FindLine(int lineIndex)
        {
            foreach (var l in leaderLines) if (l.LineIndex == lineIndex) return l;
            throw new Teigha.Runtime.Exception(ErrorStatus.InvalidIndex);
        }

        public ContentType ContentType
        {
            get { return contentType; }
            set { AssertWriteEnabled(); contentType = value; }
        }

        public ObjectId MLeaderStyle
        {
            get { return mleaderStyle; }
            set { AssertWriteEnabled(); mleaderStyle = value; }
        }

        public TextAlignmentType TextAlignmentType
        {
            get { return textAlignmentType; }
            set { AssertWriteEnabled(); textAlignmentType = value; }
        }

        /// <summary>Text height of the leader's content.</summary>
        public double TextHeight
        {
            get { return textHeight; }
            set
            {
                AssertWriteEnabled();
                if (value <= 0) throw new Teigha.Runtime.Exception(ErrorStatus.InvalidInput);
                textHeight = value;
            }
        }

        /// <summary>A copy of the content text; assign a text back to change it.</summary>
        public MText MText
        {
            get
            {
                if (!hasText) return null;
                var t = new MText();
                t.Contents = textContents;
                t.Location = TextLocation;
                t.TextHeight = textTextHeight;
                t.Width = textWidth;
                t.Rotation = textRotation;
                t.Attachment = textAttachment;
                t.TextStyleId = textStyleId;
                t.Layer = Layer.Length > 0 ? Layer : "0";
                return t;
            }
            set
            {
                AssertWriteEnabled();
                if (value == null) { hasText = false; return; }
                hasText = true;
                textContents = value.Contents;
                textTextHeight = value.TextHeight;
                textWidth = value.Width;
                textRotation = value.Rotation;
                textAttachment = value.Attachment;
                textStyleId = value.TextStyleId;
                var loc = value.Location;
                if (loc.X != 0 || loc.Y != 0 || loc.Z != 0 || textLocationSet)
                {
                    textLocation = loc;
                    textLocationSet = true;
                }
            }
        }

        /// <summary>Where the content text sits.</summary>
        public Point3d TextLocation
        {
            get
            {
                if (textLocationSet || leaderLines.Count == 0 || leaderLines[0].Vertices.Count == 0) return textLocation;
                var v = leaderLines[0].Vertices;
                return v[v.Count - 1];
            }
            set { AssertWriteEnabled(); textLocation = value; textLocationSet = true; }
        }

        /// <summary>Adds a leader (a cluster of leader lines) and returns its index.</summary>
        public int AddLeader()
        {
            AssertWriteEnabled();
            int index = nextLeaderIndex++;
            leaderIndexes.Add(index);
            return index;
        }

        /// <summary>Adds a leader line to a leader; it starts with one vertex at the content. Returns the line index.</summary>
        public int AddLeaderLine(int leaderIndex)
        {
            AssertWriteEnabled();
            if (!leaderIndexes.Contains(leaderIndex)) throw new Teigha.Runtime.Exception(ErrorStatus.InvalidIndex);
            var line = new LeaderLine { LeaderIndex = leaderIndex, LineIndex = nextLineIndex++ };
            line.Vertices.Add(TextLocation);
            leaderLines.Add(line);
            return line.LineIndex;
        }

        public void AddFirstVertex(int leaderLineIndex, Point3d point)
        {
            AssertWriteEnabled();
            FindLine(leaderLineIndex).Vertices.Insert(0, point);
        }

        public void SetLastVertex(int leaderLineIndex, Point3d point)
        {
            AssertWriteEnabled();
            var v = FindLine(leaderLineIndex).Vertices;
            if (v.Count == 0) v.Add(point); else v[v.Count - 1] = point;
        }

        public Point3d GetFirstVertex(int leaderLineIndex)
        {
            var v = FindLine(leaderLineIndex).Vertices;
            if (v.Count == 0) throw new Teigha.Runtime.Exception(ErrorStatus.InvalidIndex);
            return v[0];
        }

        internal override void AddExtents(ref Box box, Aff xf)
        {
            foreach (var l in leaderLines) foreach (var p in l.Vertices) box.Add(xf.Point(V3.Of(p)));
            var t = MText;
            if (t != null && contentType == ContentType.MTextContent) t.AddExtents(ref box, xf);
        }

        internal override List<Seg> OutlineSegments()
        {
            var segs = new List<Seg>();
            foreach (var l in leaderLines)
                for (int i = 0; i + 1 < l.Vertices.Count; i++)
                    segs.Add(new LineSeg(V3.Of(l.Vertices[i]), V3.Of(l.Vertices[i + 1]), i, i + 1));
            var t = MText;
            if (t != null && contentType == ContentType.MTextContent) segs.AddRange(t.OutlineSegments());
            return segs;
        }

        internal override void TransformCore(Aff a)
        {
            foreach (var l in leaderLines)
                for (int i = 0; i < l.Vertices.Count; i++) l.Vertices[i] = a.Point(V3.Of(l.Vertices[i])).P;
            double k = a.PlanarScale(new V3(0, 0, 1));
            if (textLocationSet) textLocation = a.Point(V3.Of(textLocation)).P;
            V3 dir = a.Vector(new V3(Math.Cos(textRotation), Math.Sin(textRotation), 0));
            textRotation = Math.Atan2(dir.Y, dir.X);
            if (textRotation < 0) textRotation += 2 * Math.PI;
            textTextHeight *= k;
            textWidth *= k;
            textHeight *= k;
        }
    }

    /// <summary>
    /// A multileader style, kept in the database's MLeader-style dictionary under its name.
    /// </summary>
    public partial class MLeaderStyle : DBObject
    {
        private string name = "";
        private string description = "";
        private double scale = 1.0;
        private double textHeight = 0.18;
        private ObjectId textStyleId;
        private ContentType contentType = ContentType.MTextContent;
        private TextAttachmentType leftAttachment = TextAttachmentType.AttachmentMiddle;
        private TextAttachmentType rightAttachment = TextAttachmentType.AttachmentMiddle;
        private TextAlignmentType textAlignmentType = TextAlignmentType.LeftAlignment;

        public MLeaderStyle() { }

        public string Name
        {
            get { return name; }
            set { AssertWriteEnabled(); name = value ?? ""; }
        }

        public double Scale
        {
            get { return scale; }
            set
            {
                AssertWriteEnabled();
                if (value < 0) throw new Teigha.Runtime.Exception(ErrorStatus.InvalidInput);
                scale = value;
            }
        }

        public void SetTextAttachmentType(TextAttachmentType type, LeaderDirectionType leaderDirection)
        {
            AssertWriteEnabled();
            if (leaderDirection == LeaderDirectionType.LeftLeader) leftAttachment = type;
            else if (leaderDirection == LeaderDirectionType.RightLeader) rightAttachment = type;
            else { leftAttachment = type; rightAttachment = type; }
        }

        /// <summary>
        /// Names the style and puts it into the database's MLeader-style dictionary under that name (replacing
        /// an entry of the same name). The caller then adds it to its transaction as a new object.
        /// </summary>
        public ObjectId PostMLeaderStyleToDb(Database db, string styleName)
        {
            if (db == null || string.IsNullOrEmpty(styleName)) throw new Teigha.Runtime.Exception(ErrorStatus.InvalidInput);
            var trx = db.TransactionManager.TopTransaction;
            DBDictionary dict = trx != null
                ? (DBDictionary)trx.GetObject(db.MLeaderStyleDictionaryId, OpenMode.ForWrite)
                : (DBDictionary)db.MLeaderStyleDictionaryId.GetObject(OpenMode.ForWrite);
            name = styleName;
            return dict.SetAt(styleName, this);
        }
    }
}
