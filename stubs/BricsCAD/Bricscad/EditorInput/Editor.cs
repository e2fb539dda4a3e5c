// Stand-in for the BricsCAD .NET API (Bricscad.EditorInput.Editor): prompts answered by the host's input lines,
// selection, jigs, UCS and views. Plain in-memory replacement, BricsCAD can't be had here.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Bricscad.ApplicationServices;
using Bricscad.Host;
using Teigha.DatabaseServices;
using Teigha.Geometry;

namespace Bricscad.EditorInput
{
    /// <summary>Handler of <see cref="Editor.PointMonitor"/>.</summary>
    public delegate void PointMonitorEventHandler(object sender, PointMonitorEventArgs e);

    /// <summary>Where the cursor is.</summary>
    public partial class InputPointContext
    {
        internal InputPointContext(Point3d raw) { RawPoint = raw; }

        /// <summary>The cursor point (WCS).</summary>
        public Point3d RawPoint { get; }
    }

    /// <summary>Arguments of <see cref="Editor.PointMonitor"/>.</summary>
    public partial class PointMonitorEventArgs : EventArgs
    {
        internal PointMonitorEventArgs(InputPointContext context) { Context = context; }
        public InputPointContext Context { get; }
    }

    /// <summary>
    /// The command line of a document. Prompts print their text and are answered by the next input
    /// line of the host: points <c>x,y[,z]</c> (or <c>@dx,dy</c> relative to the last point) in the
    /// current UCS, numbers, keywords (a unique prefix, any case, a leading "_" allowed), an empty
    /// line for Enter and <c>*Cancel*</c> for Esc.
    /// </summary>
    public partial class Editor
    {
        private readonly Document document;
        private Matrix3d ucs = Matrix3d.Identity;
        private Point3d lastPoint = Point3d.Origin;

        internal Editor(Document document) { this.document = document; }

        /// <summary>The current UCS (UCS to WCS). Prompts take UCS input and return WCS points.</summary>
        public Matrix3d CurrentUserCoordinateSystem
        {
            get => ucs;
            set => ucs = value;
        }

        /// <summary>Raised when the cursor moves: the host raises it with every point typed.</summary>
        public event PointMonitorEventHandler PointMonitor;

        // ---------------------------------------------------------------- messages

        /// <summary>Writes text on the command line.</summary>
        public void WriteMessage(string message) => HostRuntime.WriteMessage(message ?? "");

        /// <summary>Writes formatted text on the command line.</summary>
        public void WriteMessage(string message, params object[] parameter) =>
            HostRuntime.WriteMessage(parameter == null || parameter.Length == 0 ? message ?? "" : string.Format(CultureInfo.InvariantCulture, message ?? "", parameter));

        /// <summary>Regenerates the drawing (no display here: nothing to do).</summary>
        public void Regen() { }

        // ---------------------------------------------------------------- views

        /// <summary>The current view, as a new view record.</summary>
        public ViewTableRecord GetCurrentView()
        {
            var v = document.View;
            var rec = new ViewTableRecord();
            rec.CenterPoint = v.Center;
            rec.Height = v.Height;
            rec.Width = v.Width;
            rec.Target = v.Target;
            rec.ViewDirection = v.Direction;
            rec.ViewTwist = v.Twist;
            return rec;
        }

        /// <summary>Makes <paramref name="value"/> the current view (VIEWSIZE follows its height).</summary>
        public void SetCurrentView(ViewTableRecord value)
        {
            if (value == null) throw new Teigha.Runtime.Exception(Teigha.Runtime.ErrorStatus.InvalidInput);
            var v = document.View;
            if (value.Height > 0) v.Height = value.Height;
            if (value.Width > 0) v.Width = value.Width;
            v.Center = value.CenterPoint;
            v.Target = value.Target;
            if (!value.ViewDirection.IsZeroLength()) v.Direction = value.ViewDirection;
            v.Twist = value.ViewTwist;
        }

        // ---------------------------------------------------------------- input helpers

        private static bool IsCancel(string line) => line == null || string.Equals(line.Trim(), "*Cancel*", StringComparison.OrdinalIgnoreCase);

        private string Ask(PromptOptions options, string fallback)
        {
            var message = options?.Message;
            if (string.IsNullOrEmpty(message) || message.Trim().Length == 0)
                message = (message ?? "") + fallback;
            if (options != null)
            {
                if (options.AppendKeywordsToMessage && options.Keywords.Count > 0 && !message.Contains("["))
                    message = message.TrimEnd(' ', ':') + " [" + string.Join("/", options.Keywords.Names) + "]";
                var def = options.DefaultDisplay;
                if (def != null && !message.Contains("<"))
                    message = message.TrimEnd(' ', ':') + " <" + def + ">";
            }
            return HostRuntime.Prompt(message);
        }

        private void Invalid(string text) => HostRuntime.WriteMessage("\n" + text);

        internal bool TryParsePoint(string text, out Point3d wcs)
        {
            wcs = Point3d.Origin;
            var t = text.Trim();
            var relative = t.StartsWith("@");
            if (relative) t = t.Substring(1);
            var parts = t.Split(',');
            if (parts.Length < 2 || parts.Length > 3) return false;
            var v = new double[3];
            for (int i = 0; i < parts.Length; i++)
            {
                if (!double.TryParse(parts[i].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out v[i]))
                    return false;
            }
            var p = new Point3d(v[0], v[1], v[2]);
            if (relative)
            {
                var lastUcs = lastPoint.TransformBy(ucs.Inverse());
                p = new Point3d(lastUcs.X + p.X, lastUcs.Y + p.Y, lastUcs.Z + p.Z);
            }
            wcs = p.TransformBy(ucs);
            return true;
        }

        /// <summary>Reads a point typed on the command line (also lets the cursor pass there: PointMonitor).</summary>
        private void PointTyped(Point3d wcs)
        {
            lastPoint = wcs;
            // Only typed points raise PointMonitor in this stub, each one once; the CAD raises it
            // whenever the cursor moves over the drawing.
            PointMonitor?.Invoke(this, new PointMonitorEventArgs(new InputPointContext(wcs)));
        }

        private static bool TryParseNumber(string text, out double value) =>
            double.TryParse(text.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out value);

        /// <summary>The angle of the plan vector from <paramref name="a"/> to <paramref name="b"/> in the UCS, 0..2π.</summary>
        private double UcsAngle(Point3d a, Point3d b)
        {
            var inv = ucs.Inverse();
            var pa = a.TransformBy(inv); var pb = b.TransformBy(inv);
            var ang = Math.Atan2(pb.Y - pa.Y, pb.X - pa.X);
            return ang < 0 ? ang + 2 * Math.PI : ang;
        }

        // ---------------------------------------------------------------- points

        public PromptPointResult GetPoint(string message) => GetPoint(new PromptPointOptions(message));

        public PromptPointResult GetPoint(PromptPointOptions options)
        {
            if (options == null) throw new Teigha.Runtime.Exception(Teigha.Runtime.ErrorStatus.InvalidInput);
            return PointCore(options, "Specify point");
        }

        private PromptPointResult PointCore(PromptOptions options, string fallback)
        {
            while (true)
            {
                var line = Ask(options, fallback);
                if (IsCancel(line)) return new PromptPointResult(PromptStatus.Cancel, "", Point3d.Origin);
                var t = line.Trim();
                if (t.Length == 0)
                {
                    if (options.Keywords.Default != null)
                        return new PromptPointResult(PromptStatus.Keyword, options.Keywords.Default, Point3d.Origin);
                    return new PromptPointResult(PromptStatus.None, "", Point3d.Origin);
                }
                if (TryParsePoint(t, out var p))
                {
                    PointTyped(p);
                    return new PromptPointResult(PromptStatus.OK, "", p);
                }
                var kw = options.Keywords.Match(t);
                if (kw != null) return new PromptPointResult(PromptStatus.Keyword, kw, Point3d.Origin);
                Invalid(options.Keywords.Count > 0 ? "Point or option keyword required." : "Invalid point.");
            }
        }

        /// <summary>
        /// This stub ignores useBase and basePoint and reads the point as a plain GetPoint would;
        /// in the CAD they only draw the rubber-band line from the base point while dragging.
        /// </summary>
        internal PromptPointResult AcquirePointCore(JigPromptOptions options, bool useBase, Point3d basePoint) =>
            PointCore(options, "Specify point");

        // ---------------------------------------------------------------- numbers

        public PromptDoubleResult GetDouble(string message) => GetDouble(new PromptDoubleOptions(message));

        public PromptDoubleResult GetDouble(PromptDoubleOptions options) =>
            NumberCore(options, "Enter a value", options.UseDefaultValue, options.DefaultValue, options.AllowZero, options.AllowNegative,
                "Requires numeric value.", t => TryParseNumber(t, out var v) ? (double?)v : null);

        public PromptIntegerResult GetInteger(PromptIntegerOptions options)
        {
            var r = NumberCore(options, "Enter an integer", options.UseDefaultValue, options.DefaultValue, options.AllowZero, options.AllowNegative,
                "Requires an integer value.",
                t => int.TryParse(t.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out var i) ? (double?)i : null);
            return new PromptIntegerResult(r.Status, r.StringResult, (int)r.Value);
        }

        public PromptDoubleResult GetDistance(PromptDistanceOptions options) =>
            AcquireDistanceCore(options, options.UseBasePoint, options.BasePoint, options.UseDefaultValue, options.DefaultValue, options.AllowZero, options.AllowNegative);

        public PromptDoubleResult GetAngle(PromptAngleOptions options) =>
            AcquireAngleCore(options, options.UseBasePoint, options.BasePoint, options.UseDefaultValue, options.DefaultValue, options.AllowZero, options.AllowNegative);

        /// <summary>A number, a keyword, Enter (default or None) or cancel; bad input asks again.</summary>
        private PromptDoubleResult NumberCore(PromptOptions options, string fallback, bool hasDefault, double defaultValue,
            bool allowZero, bool allowNegative, string invalidText, Func<string, double?> parse, Func<string, double?> pointInput = null)
        {
            while (true)
            {
                var line = Ask(options, fallback);
                if (IsCancel(line)) return new PromptDoubleResult(PromptStatus.Cancel, "", 0);
                var t = line.Trim();
                if (t.Length == 0)
                {
                    if (hasDefault) return new PromptDoubleResult(PromptStatus.OK, "", defaultValue);
                    if (options.Keywords.Default != null) return new PromptDoubleResult(PromptStatus.Keyword, options.Keywords.Default, 0);
                    return new PromptDoubleResult(PromptStatus.None, "", 0);
                }
                var value = parse(t) ?? pointInput?.Invoke(t);
                if (value == null)
                {
                    var kw = options.Keywords.Match(t);
                    if (kw != null) return new PromptDoubleResult(PromptStatus.Keyword, kw, 0);
                    Invalid(invalidText);
                    continue;
                }
                var v = value.Value;
                if ((!allowZero && v == 0) || (!allowNegative && v < 0))
                {
                    Invalid(!allowZero && !allowNegative ? "Value must be positive and nonzero." : !allowZero ? "Value must be nonzero." : "Value must be positive.");
                    continue;
                }
                return new PromptDoubleResult(PromptStatus.OK, "", v);
            }
        }

        /// <summary>A second point for a distance or angle measured from <paramref name="first"/>; null when cancelled.</summary>
        private Point3d? SecondPoint(Point3d first)
        {
            while (true)
            {
                var line = HostRuntime.Prompt("Specify second point");
                if (IsCancel(line)) return null;
                if (TryParsePoint(line, out var p)) { PointTyped(p); return p; }
                Invalid("Invalid point.");
            }
        }

        internal PromptDoubleResult AcquireDistanceCore(PromptOptions options, bool useBase, Point3d basePoint, bool hasDefault, double defaultValue,
            bool allowZero, bool allowNegative)
        {
            var cancelled = false;
            var r = NumberCore(options, "Specify distance", hasDefault, defaultValue, allowZero, allowNegative, "Requires numeric distance or two points.",
                t => TryParseNumber(t, out var v) ? (double?)v : null,
                t =>
                {
                    if (!TryParsePoint(t, out var p)) return null;
                    PointTyped(p);
                    if (useBase) return basePoint.DistanceTo(p);
                    var q = SecondPoint(p);
                    if (q == null) { cancelled = true; return 0; }
                    return p.DistanceTo(q.Value);
                });
            return cancelled ? new PromptDoubleResult(PromptStatus.Cancel, "", 0) : r;
        }

        internal PromptDoubleResult AcquireAngleCore(PromptOptions options, bool useBase, Point3d basePoint, bool hasDefault, double defaultValue,
            bool allowZero, bool allowNegative)
        {
            var cancelled = false;
            var r = NumberCore(options, "Specify angle", hasDefault, defaultValue, allowZero, allowNegative, "Requires valid numeric angle or second point.",
                t => TryParseNumber(t, out var deg) ? (double?)(deg * Math.PI / 180.0) : null,
                t =>
                {
                    if (!TryParsePoint(t, out var p)) return null;
                    PointTyped(p);
                    if (useBase) return UcsAngle(basePoint, p);
                    var q = SecondPoint(p);
                    if (q == null) { cancelled = true; return 0; }
                    return UcsAngle(p, q.Value);
                });
            return cancelled ? new PromptDoubleResult(PromptStatus.Cancel, "", 0) : r;
        }

        // ---------------------------------------------------------------- text and keywords

        public PromptResult GetString(string message) => GetString(new PromptStringOptions(message));

        /// <summary>Text typed (Enter gives an empty string, as in the CAD).</summary>
        public PromptResult GetString(PromptStringOptions options)
        {
            var line = Ask(options, "Enter text");
            if (IsCancel(line)) return new PromptResult(PromptStatus.Cancel, "");
            var text = line.Trim();
            var kw = options.Keywords.Count > 0 ? options.Keywords.Match(text) : null;
            if (kw != null) return new PromptResult(PromptStatus.Keyword, kw);
            return new PromptResult(PromptStatus.OK, text);
        }

        /// <summary>One of the options' keywords (OK with StringResult), Enter → default or None.</summary>
        public PromptResult GetKeywords(PromptKeywordOptions options)
        {
            while (true)
            {
                var line = Ask(options, "Enter an option");
                if (IsCancel(line)) return new PromptResult(PromptStatus.Cancel, "");
                var t = line.Trim();
                if (t.Length == 0)
                {
                    if (options.Keywords.Default != null) return new PromptResult(PromptStatus.OK, options.Keywords.Default);
                    return new PromptResult(PromptStatus.None, "");
                }
                var kw = options.Keywords.Match(t);
                if (kw != null) return new PromptResult(PromptStatus.OK, kw);
                Invalid("Invalid option keyword.");
            }
        }

        // ---------------------------------------------------------------- entities

        public PromptEntityResult GetEntity(string message) => GetEntity(new PromptEntityOptions(message));

        /// <summary>Picks the entity nearest to the typed point (within the pick box) in the current space.</summary>
        public PromptEntityResult GetEntity(PromptEntityOptions options)
        {
            while (true)
            {
                var line = Ask(options, "Select entity");
                if (IsCancel(line)) return new PromptEntityResult(PromptStatus.Cancel, "", ObjectId.Null, Point3d.Origin);
                var t = line.Trim();
                if (t.Length == 0)
                {
                    if (options.Keywords.Default != null) return new PromptEntityResult(PromptStatus.Keyword, options.Keywords.Default, ObjectId.Null, Point3d.Origin);
                    return new PromptEntityResult(PromptStatus.None, "", ObjectId.Null, Point3d.Origin);
                }
                if (TryParsePoint(t, out var p))
                {
                    PointTyped(p);
                    using (var tr = document.Database.TransactionManager.StartTransaction())
                    {
                        var hit = SelectionEngine.Pick(SelectionEngine.SpaceEntities(tr, document.Database.CurrentSpaceId), p, PickTolerance);
                        var id = hit?.ObjectId ?? ObjectId.Null;
                        var allowed = hit != null && options.IsAllowed(hit);
                        tr.Commit();
                        if (hit == null) { Invalid("Nothing selected."); continue; }
                        if (!allowed) { HostRuntime.WriteMessage(RejectLine(options.RejectMessage)); continue; }
                        return new PromptEntityResult(PromptStatus.OK, "", id, p);
                    }
                }
                var kw = options.Keywords.Match(t);
                if (kw != null) return new PromptEntityResult(PromptStatus.Keyword, kw, ObjectId.Null, Point3d.Origin);
                Invalid("Invalid selection. Expects a point" + (options.Keywords.Count > 0 ? " or option keyword." : "."));
            }
        }

        private static string RejectLine(string message)
        {
            var m = message ?? "";
            return m.StartsWith("\n") ? m : "\n" + m;
        }

        /// <summary>The pick box half-size in drawing units: 3 pixels at the current view size.</summary>
        internal double PickTolerance => 3.0 * document.View.Height / SystemVariables.ScreenSize.Y;

        // ---------------------------------------------------------------- selection

        public PromptSelectionResult GetSelection(SelectionFilter filter) => GetSelection(new PromptSelectionOptions(), filter);

        public PromptSelectionResult GetSelection(PromptSelectionOptions options) => GetSelection(options, null);

        /// <summary>
        /// Selection by lines: a pick <c>x,y</c>, <c>ALL</c>, <c>W p1 p2</c>, <c>C p1 p2</c>, <c>F p1 p2 …</c>,
        /// <c>WP p1 p2 p3 …</c>, <c>CP p1 p2 p3 …</c>; an empty line ends (SingleOnly ends after the first find).
        /// Only entities passing <paramref name="filter"/> are added. Nothing selected → Error.
        /// </summary>
        public PromptSelectionResult GetSelection(PromptSelectionOptions options, SelectionFilter filter)
        {
            options = options ?? new PromptSelectionOptions();
            Func<Entity, Transaction, bool> test;
            try { test = FilterEvaluator.Compile(filter); }
            catch (Teigha.Runtime.Exception) { return new PromptSelectionResult(PromptStatus.Error, null); }
            var ids = new List<ObjectId>();
            while (true)
            {
                var msg = string.IsNullOrEmpty(options.MessageForAdding) ? "Select objects" : options.MessageForAdding;
                var line = HostRuntime.Prompt(msg);
                if (IsCancel(line)) return new PromptSelectionResult(PromptStatus.Cancel, null);
                if (line.Trim().Length == 0) break;
                var found = ParseSelection(line, test, out var ok);
                if (!ok)
                {
                    Invalid("*Invalid selection*\nExpects a point or ALL/W/C/F/WP/CP");
                    continue;
                }
                var added = 0;
                foreach (var id in found)
                    if (!ids.Contains(id)) { ids.Add(id); added++; }
                HostRuntime.WriteMessage(found.Count + " found" + (found.Count != added ? ", " + (found.Count - added) + " duplicate" : "") + ", " + ids.Count + " total\n");
                if (options.SingleOnly && ids.Count > 0) break;
            }
            return ids.Count > 0 ? new PromptSelectionResult(PromptStatus.OK, new SelectionSet(ids)) : new PromptSelectionResult(PromptStatus.Error, null);
        }

        /// <summary>Evaluates one selection line; <paramref name="ok"/> is false when it is not selection syntax.</summary>
        internal List<ObjectId> ParseSelection(string line, Func<Entity, Transaction, bool> test, out bool ok)
        {
            ok = false;
            var result = new List<ObjectId>();
            var words = line.Trim().Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0) return result;
            var head = words[0].ToUpperInvariant().TrimStart('_');
            var db = document.Database;
            using (var tr = db.TransactionManager.StartTransaction())
            {
                if (words.Length == 1 && TryParsePoint(words[0], out var pick))
                {
                    ok = true;
                    PointTyped(pick);
                    var hit = SelectionEngine.Pick(SelectionEngine.SpaceEntities(tr, db.CurrentSpaceId).Where(e => test(e, tr)), pick, PickTolerance);
                    if (hit != null) result.Add(hit.ObjectId);
                }
                else if (words.Length == 1 && head == "ALL")
                {
                    ok = true;
                    result.AddRange(SelectionEngine.SpaceEntities(tr, db.CurrentSpaceId).Where(e => test(e, tr)).Select(e => e.ObjectId));
                }
                else
                {
                    SelectionMode mode;
                    int min, max;
                    switch (head)
                    {
                        case "W": mode = SelectionMode.Window; min = 2; max = 2; break;
                        case "C": mode = SelectionMode.Crossing; min = 2; max = 2; break;
                        case "F": mode = SelectionMode.Fence; min = 2; max = int.MaxValue; break;
                        case "WP": mode = SelectionMode.WindowPolygon; min = 3; max = int.MaxValue; break;
                        case "CP": mode = SelectionMode.CrossingPolygon; min = 3; max = int.MaxValue; break;
                        default: tr.Commit(); return result;
                    }
                    var pts = new List<Point3d>();
                    for (int i = 1; i < words.Length; i++)
                    {
                        if (!TryParsePoint(words[i], out var p)) { tr.Commit(); return result; }
                        pts.Add(p);
                    }
                    if (pts.Count < min || pts.Count > max) { tr.Commit(); return result; }
                    ok = true;
                    result.AddRange(SelectBy(tr, SelectionEngine.SpaceEntities(tr, db.CurrentSpaceId), mode, pts, test));
                }
                tr.Commit();
            }
            return result;
        }

        private static IEnumerable<ObjectId> SelectBy(Transaction tr, IEnumerable<Entity> entities, SelectionMode mode, IList<Point3d> pts, Func<Entity, Transaction, bool> test) =>
            entities.Where(e => test(e, tr) && SelectionEngine.Selects(e, mode, pts)).Select(e => e.ObjectId).ToList();

        private PromptSelectionResult Programmatic(SelectionFilter filter, Func<Transaction, IEnumerable<Entity>> source, SelectionMode? mode, IList<Point3d> pts)
        {
            Func<Entity, Transaction, bool> test;
            try { test = FilterEvaluator.Compile(filter); }
            catch (Teigha.Runtime.Exception) { return new PromptSelectionResult(PromptStatus.Error, null); }
            List<ObjectId> ids;
            using (var tr = document.Database.TransactionManager.StartTransaction())
            {
                var entities = source(tr);
                ids = mode == null
                    ? entities.Where(e => test(e, tr)).Select(e => e.ObjectId).ToList()
                    : SelectBy(tr, entities, mode.Value, pts, test).ToList();
                tr.Commit();
            }
            return ids.Count > 0 ? new PromptSelectionResult(PromptStatus.OK, new SelectionSet(ids)) : new PromptSelectionResult(PromptStatus.Error, null);
        }

        /// <summary>
        /// SelectCrossingWindow, SelectFence and SelectWindowPolygon test every entity of the
        /// current space here, whether or not it lies in the current view; in the CAD these
        /// selections find only objects visible on screen.
        /// </summary>
        private IEnumerable<Entity> CurrentSpace(Transaction tr) => SelectionEngine.SpaceEntities(tr, document.Database.CurrentSpaceId);

        private static List<Point3d> Points(Point3dCollection points)
        {
            var list = new List<Point3d>();
            if (points != null) foreach (Point3d p in points) list.Add(p);
            return list;
        }

        public PromptSelectionResult SelectAll(SelectionFilter filter) =>
            Programmatic(filter, tr => SelectionEngine.AllLayoutEntities(tr, document.Database), null, null);

        public PromptSelectionResult SelectCrossingWindow(Point3d pt1, Point3d pt2, SelectionFilter filter) =>
            Programmatic(filter, CurrentSpace, SelectionMode.Crossing, new List<Point3d> { pt1, pt2 });

        public PromptSelectionResult SelectFence(Point3dCollection fence, SelectionFilter filter)
        {
            var pts = Points(fence);
            if (pts.Count < 2) return new PromptSelectionResult(PromptStatus.Error, null);
            return Programmatic(filter, CurrentSpace, SelectionMode.Fence, pts);
        }

        public PromptSelectionResult SelectWindowPolygon(Point3dCollection polygon) => SelectWindowPolygon(polygon, null);

        public PromptSelectionResult SelectWindowPolygon(Point3dCollection polygon, SelectionFilter filter)
        {
            var pts = Points(polygon);
            if (pts.Count < 3) return new PromptSelectionResult(PromptStatus.Error, null);
            return Programmatic(filter, CurrentSpace, SelectionMode.WindowPolygon, pts);
        }

        /// <summary>The pickfirst selection (objects selected before the command): OK when any, else Error.</summary>
        public PromptSelectionResult SelectImplied()
        {
            var ids = document.ImpliedSelection.Where(i => !i.IsNull && !i.IsErased).ToList();
            return ids.Count > 0 ? new PromptSelectionResult(PromptStatus.OK, new SelectionSet(ids)) : new PromptSelectionResult(PromptStatus.Error, null);
        }

        /// <summary>Replaces the pickfirst selection.</summary>
        public void SetImpliedSelection(ObjectId[] selectedObjects)
        {
            document.ImpliedSelection.Clear();
            if (selectedObjects != null)
                foreach (var id in selectedObjects)
                    if (!id.IsNull && !document.ImpliedSelection.Contains(id)) document.ImpliedSelection.Add(id);
            HostRuntime.ImpliedSelectionSet(document);
        }

        // ---------------------------------------------------------------- jigs

        /// <summary>
        /// Runs the jig on the next answered input: Sampler reads it (AcquirePoint/Angle/Distance); on
        /// SamplerStatus.OK the jig is updated (Update or WorldDraw); a DrawJig is also drawn when the drag
        /// starts. A point → OK, a keyword → Keyword, Enter → None, *Cancel* → Cancel; Sampler returning
        /// Cancel → Cancel.
        /// </summary>
        public PromptResult Drag(Jig jig)
        {
            if (jig == null) throw new Teigha.Runtime.Exception(Teigha.Runtime.ErrorStatus.InvalidInput);
            // The CAD shows a draw jig's graphics as soon as the drag starts, before any input.
            if (jig is DrawJig) jig.Refresh();
            var prompts = new JigPrompts(this);
            // Sampler runs once here, on the one line the host answers; the CAD calls it again and
            // again as the cursor moves, until a point, keyword, Enter or Esc ends the drag.
            var status = jig.CallSampler(prompts);
            var acquired = prompts.LastResult;
            if (acquired == null)
                return new PromptResult(status == SamplerStatus.Cancel ? PromptStatus.Cancel : PromptStatus.OK, "");
            if (acquired.Status != PromptStatus.OK)
                return new PromptResult(acquired.Status, acquired.StringResult);
            if (status == SamplerStatus.Cancel)
                return new PromptResult(PromptStatus.Cancel, "");
            if (status == SamplerStatus.OK)
                jig.Refresh();
            return new PromptResult(PromptStatus.OK, "");
        }
    }
}
