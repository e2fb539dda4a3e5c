// Stand-in for the BricsCAD .NET API (Teigha.DatabaseServices): plain in-memory replacement, BricsCAD can't be had here.
using System;
using System.Collections.Generic;
using System.Text;
using Teigha.Geometry;

namespace Teigha.DatabaseServices
{
    /// <summary>
    /// Multi-line text: Contents (with MText format codes) placed at Location by Attachment, TextHeight per line,
    /// Width of the column (0 = no wrapping), Rotation. Extents use 0.6 × TextHeight per character and
    /// 5/3 × TextHeight per line (no fonts here).
    /// </summary>
    public partial class MText : Entity
    {
        private string contents = "";
        private Point3d location;
        private double textHeight = 0.2;
        private double width;
        private double height;
        private double rotation;
        private AttachmentPoint attachment = AttachmentPoint.TopLeft;
        private ObjectId textStyleId;
        private Vector3d normal = new Vector3d(0, 0, 1);

        public MText() { }

        public string Contents
        {
            get { return contents; }
            set { AssertWriteEnabled(); contents = value ?? ""; }
        }

        /// <summary>The contents without format codes.</summary>
        public string Text { get { return PlainText(contents); } }

        public Point3d Location
        {
            get { return location; }
            set { AssertWriteEnabled(); location = value; }
        }

        public double TextHeight
        {
            get { return textHeight; }
            set
            {
                AssertWriteEnabled();
                if (value <= 0 || double.IsNaN(value)) throw new Teigha.Runtime.Exception(Teigha.Runtime.ErrorStatus.InvalidInput);
                textHeight = value;
            }
        }

        public double Width
        {
            get { return width; }
            set { AssertWriteEnabled(); width = value; }
        }

        /// <summary>Height of the text box as set (0 = as tall as the text).</summary>
        public double Height
        {
            get { return height; }
            set { AssertWriteEnabled(); height = value; }
        }

        public double Rotation
        {
            get { return rotation; }
            set { AssertWriteEnabled(); rotation = value; }
        }

        public AttachmentPoint Attachment
        {
            get { return attachment; }
            set { AssertWriteEnabled(); attachment = value; }
        }

        public ObjectId TextStyleId
        {
            get { return textStyleId; }
            set { AssertWriteEnabled(); textStyleId = value; }
        }

        /// <summary>Size of the text: the longest line and the number of lines.</summary>
        public double ActualWidth
        {
            get
            {
                double w = 0;
                foreach (var line in Text.Split('\n')) w = Math.Max(w, line.Length * 0.6 * textHeight);
                // When a column width is set, this stub returns that width instead of the measured
                // text. The library's ActualWidth reports the width the text really takes, which
                // can be narrower than Width.
                return width > 0 ? Math.Max(width, 0) : w;
            }
        }

        public double ActualHeight
        {
            get
            {
                int lines = Text.Split('\n').Length;
                return Math.Max(height, textHeight * (1 + (lines - 1) * 5.0 / 3.0));
            }
        }

        /// <summary>
        /// Sets the contents from rich text: the RTF control words and groups are dropped, paragraph breaks become
        /// MText paragraph codes. Text that is not RTF is taken as it is.
        /// </summary>
        public int SetContentsRtf(string rtfString)
        {
            AssertWriteEnabled();
            // This stub drops fonts, bold, colour and other RTF formatting, keeping only paragraph
            // breaks and tabs. The library's SetContentsRtf turns that formatting into MText
            // format codes.
            contents = RtfToMText(rtfString ?? "");
            return contents.Length;
        }

        internal static string RtfToMText(string rtf)
        {
            string s = rtf.TrimStart();
            if (!s.StartsWith("{\\rtf", StringComparison.Ordinal)) return rtf;
            var sb = new StringBuilder();
            int depth = 0;
            var skipDepth = new Stack<int>();
            for (int i = 0; i < s.Length; i++)
            {
                char c = s[i];
                bool skipping = skipDepth.Count > 0;
                if (c == '{') { depth++; continue; }
                if (c == '}')
                {
                    if (skipDepth.Count > 0 && skipDepth.Peek() == depth) skipDepth.Pop();
                    depth--;
                    continue;
                }
                if (c == '\\')
                {
                    if (i + 1 < s.Length && (s[i + 1] == '\\' || s[i + 1] == '{' || s[i + 1] == '}'))
                    {
                        if (!skipping) sb.Append(s[i + 1]);
                        i++;
                        continue;
                    }
                    if (i + 1 < s.Length && s[i + 1] == '*') { if (!skipping) skipDepth.Push(depth); i++; continue; }
                    if (i + 1 < s.Length && s[i + 1] == '\'')
                    {
                        if (i + 3 < s.Length && !skipping)
                            sb.Append((char)Convert.ToInt32(s.Substring(i + 2, 2), 16));
                        i += 3;
                        continue;
                    }
                    int j = i + 1;
                    while (j < s.Length && char.IsLetter(s[j])) j++;
                    string word = s.Substring(i + 1, j - i - 1);
                    int k = j;
                    if (k < s.Length && (s[k] == '-' || char.IsDigit(s[k])))
                    {
                        k++;
                        while (k < s.Length && char.IsDigit(s[k])) k++;
                    }
                    if (k < s.Length && s[k] == ' ') k++;
                    if (!skipping)
                    {
                        if (word == "fonttbl" || word == "colortbl" || word == "stylesheet" || word == "info") skipDepth.Push(depth);
                        else if (word == "par" || word == "line") sb.Append("\\P");
                        else if (word == "tab") sb.Append('\t');
                    }
                    i = k - 1;
                    continue;
                }
                if (c == '\r' || c == '\n') continue;
                if (!skipping) sb.Append(c);
            }
            string result = sb.ToString();
            while (result.EndsWith("\\P", StringComparison.Ordinal)) result = result.Substring(0, result.Length - 2);
            return result;
        }

        /// <summary>Contents without MText format codes (\P → new line, {\X...;} codes dropped).</summary>
        internal static string PlainText(string mtext)
        {
            var sb = new StringBuilder();
            for (int i = 0; i < mtext.Length; i++)
            {
                char c = mtext[i];
                if (c == '{' || c == '}') continue;
                if (c == '\\' && i + 1 < mtext.Length)
                {
                    char code = mtext[i + 1];
                    if (code == 'P') { sb.Append('\n'); i++; continue; }
                    if (code == '\\' || code == '{' || code == '}') { sb.Append(code); i++; continue; }
                    if (code == '~') { sb.Append(' '); i++; continue; }
                    if ("LlOoKkNn".IndexOf(code) >= 0) { i++; continue; }
                    int semi = mtext.IndexOf(';', i);
                    if ("FfHhWwQqTtACcpS".IndexOf(code) >= 0 && semi > 0) { i = semi; continue; }
                    i++;
                    continue;
                }
                sb.Append(c);
            }
            return sb.ToString();
        }

        internal V3[] Corners()
        {
            double w = ActualWidth, h = ActualHeight;
            int a = (int)attachment - 1;
            double x0 = -(a % 3) * w / 2;
            double y1 = (a / 3) * h / 2; // top edge above the location
            V3 o = V3.Of(location);
            V3 n = V3.Of(normal);
            V3 dx = Ocs.Direction(n, rotation);
            V3 dy = n.Unit.Cross(dx);
            return new[]
            {
                o + dx * x0 + dy * (y1 - h),
                o + dx * (x0 + w) + dy * (y1 - h),
                o + dx * (x0 + w) + dy * y1,
                o + dx * x0 + dy * y1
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
            double k = a.PlanarScale(n);
            location = a.Point(V3.Of(location)).P;
            rotation = Ocs.TransformAngle(a, n, rotation, out V3 nn);
            normal = nn.V;
            textHeight *= k;
            width *= k;
            height *= k;
        }
    }
}
