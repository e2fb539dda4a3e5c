// Stand-in for the BricsCAD .NET API (Bricscad.EditorInput selection sets and filters): plain in-memory
// replacement, BricsCAD can't be had here.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Teigha.DatabaseServices;

namespace Bricscad.EditorInput
{
    /// <summary>A selection filter: DXF group codes and values, with -4 logical groups.</summary>
    public partial class SelectionFilter
    {
        private readonly TypedValue[] values;

        public SelectionFilter(TypedValue[] value)
        {
            values = value == null ? new TypedValue[0] : (TypedValue[])value.Clone();
        }

        /// <summary>The filter's values (a copy).</summary>
        public TypedValue[] GetFilter() => (TypedValue[])values.Clone();
    }

    /// <summary>One object of a selection set.</summary>
    public partial class SelectedObject
    {
        internal SelectedObject(ObjectId id) { ObjectId = id; }

        public ObjectId ObjectId { get; }
    }

    /// <summary>A set of selected objects.</summary>
    public partial class SelectionSet : ICollection, IEnumerable
    {
        private readonly List<ObjectId> ids;

        internal SelectionSet(IEnumerable<ObjectId> ids) { this.ids = ids.ToList(); }

        /// <summary>Number of objects.</summary>
        public int Count => ids.Count;

        /// <summary>The object at <paramref name="index"/>.</summary>
        public SelectedObject this[int index]
        {
            get
            {
                if (index < 0 || index >= ids.Count)
                    throw new Teigha.Runtime.Exception(Teigha.Runtime.ErrorStatus.InvalidIndex);
                return new SelectedObject(ids[index]);
            }
        }

        /// <summary>The ids of the selected objects, in selection order.</summary>
        public ObjectId[] GetObjectIds() => ids.ToArray();

        public IEnumerator GetEnumerator() => ids.Select(i => new SelectedObject(i)).ToList().GetEnumerator();

        public void CopyTo(Array array, int index)
        {
            foreach (var o in this) array.SetValue(o, index++);
        }

        public bool IsSynchronized => false;
        public object SyncRoot => this;
    }

    /// <summary>Evaluates selection filters on entities (stand-in internal; cad-api.md §5).</summary>
    internal static class FilterEvaluator
    {
        private abstract class Node { internal abstract bool Test(Entity e, Transaction tr); }

        private sealed class Leaf : Node
        {
            internal int Code; internal object Value;
            internal override bool Test(Entity e, Transaction tr) => TestCode(Code, Value, e, tr);
        }

        private sealed class Group : Node
        {
            internal string Op; internal readonly List<Node> Items = new List<Node>();
            internal override bool Test(Entity e, Transaction tr)
            {
                switch (Op)
                {
                    case "or": return Items.Any(n => n.Test(e, tr));
                    case "not": return !Items.All(n => n.Test(e, tr));
                    case "xor": return Items.Count(n => n.Test(e, tr)) == 1;
                    default: return Items.All(n => n.Test(e, tr));
                }
            }
        }

        /// <summary>Parses a filter into a tree; throws InvalidInput when the groups don't pair up.</summary>
        internal static Func<Entity, Transaction, bool> Compile(SelectionFilter filter)
        {
            if (filter == null) return (e, tr) => true;
            var root = new Group { Op = "and" };
            var stack = new Stack<Group>();
            stack.Push(root);
            foreach (var tv in filter.GetFilter())
            {
                if (tv.TypeCode == -4)
                {
                    // In this stub only the four logical groups are accepted, each opened with "<"
                    // and closed with ">". Relational operators such as "<", ">=", "=" or "!=" are
                    // a different case: BricsCAD, like AutoCAD, accepts them ahead of a numeric
                    // group code to compare values, but here they throw InvalidInput. A bare "<"
                    // gives an empty group name, a bare ">" fails the name check, and "=" matches
                    // neither branch.
                    var op = Convert.ToString(tv.Value, CultureInfo.InvariantCulture).Trim().ToLowerInvariant();
                    if (op.StartsWith("<"))
                    {
                        var g = new Group { Op = op.Substring(1) };
                        if (g.Op != "and" && g.Op != "or" && g.Op != "not" && g.Op != "xor")
                            throw new Teigha.Runtime.Exception(Teigha.Runtime.ErrorStatus.InvalidInput);
                        stack.Peek().Items.Add(g);
                        stack.Push(g);
                    }
                    else if (op.EndsWith(">"))
                    {
                        var name = op.Substring(0, op.Length - 1);
                        if (stack.Count < 2 || stack.Peek().Op != name)
                            throw new Teigha.Runtime.Exception(Teigha.Runtime.ErrorStatus.InvalidInput);
                        stack.Pop();
                    }
                    else
                        throw new Teigha.Runtime.Exception(Teigha.Runtime.ErrorStatus.InvalidInput);
                }
                else
                {
                    switch ((int)tv.TypeCode)
                    {
                        // Only these seven group codes can be tested. Any other code, such as 10
                        // for a point or 40 for a radius, throws InvalidInput in this stub, while
                        // the real filters accept and test codes like these.
                        case 0: case 2: case 6: case 8: case 62: case 67: case 1001: break;
                        default: throw new Teigha.Runtime.Exception(Teigha.Runtime.ErrorStatus.InvalidInput);
                    }
                    stack.Peek().Items.Add(new Leaf { Code = tv.TypeCode, Value = tv.Value });
                }
            }
            if (stack.Count != 1)
                throw new Teigha.Runtime.Exception(Teigha.Runtime.ErrorStatus.InvalidInput);
            return root.Test;
        }

        /// <summary>The DXF type name of an entity (code 0).</summary>
        internal static string DxfName(Entity e)
        {
            switch (e.GetType().Name)
            {
                case "Polyline": return "LWPOLYLINE";
                case "Polyline2d": return "POLYLINE";
                case "Polyline3d": return "POLYLINE";
                case "BlockReference": return "INSERT";
                case "Table": return "ACAD_TABLE";
                case "DBText": return "TEXT";
                case "MText": return "MTEXT";
                case "MLeader": return "MULTILEADER";
                case "DBPoint": return "POINT";
                case "AttributeDefinition": return "ATTDEF";
                case "AttributeReference": return "ATTRIB";
                default: return e.GetType().Name.ToUpperInvariant();
            }
        }

        private static bool TestCode(int code, object value, Entity e, Transaction tr)
        {
            var text = Convert.ToString(value, CultureInfo.InvariantCulture) ?? "";
            switch (code)
            {
                case 0: return WildcardMatch(DxfName(e), text);
                case 2:
                    {
                        var br = e as BlockReference;
                        return br != null && WildcardMatch(br.Name ?? "", text);
                    }
                case 6: return WildcardMatch(e.Linetype ?? "", text);
                case 8: return WildcardMatch(e.Layer ?? "", text);
                case 62: return e.ColorIndex == Convert.ToInt32(value, CultureInfo.InvariantCulture);
                case 67:
                    {
                        var owner = tr.GetObject(e.OwnerId, OpenMode.ForRead) as BlockTableRecord;
                        var inPaper = owner == null || !string.Equals(owner.Name, BlockTableRecord.ModelSpace, StringComparison.OrdinalIgnoreCase);
                        return (inPaper ? 1 : 0) == Convert.ToInt32(value, CultureInfo.InvariantCulture);
                    }
                case 1001:
                    {
                        var xdata = e.XData;
                        if (xdata == null) return false;
                        foreach (TypedValue tv in xdata)
                        {
                            if (tv.TypeCode == 1001 && WildcardMatch(Convert.ToString(tv.Value, CultureInfo.InvariantCulture) ?? "", text))
                                return true;
                        }
                        return false;
                    }
                default: return false;
            }
        }

        private static readonly Dictionary<string, Regex> patternCache = new Dictionary<string, Regex>();

        /// <summary>
        /// The CAD's wildcard match, case-insensitive: comma-separated patterns with * ? # @ . ~ [ ] and ` escapes.
        /// </summary>
        internal static bool WildcardMatch(string text, string pattern)
        {
            if (!patternCache.TryGetValue(pattern, out var regex))
            {
                regex = new Regex(ToRegex(pattern), RegexOptions.IgnoreCase | RegexOptions.CultureInvariant | RegexOptions.Singleline);
                patternCache[pattern] = regex;
            }
            return regex.IsMatch(text);
        }

        private static string ToRegex(string pattern)
        {
            var alternatives = new List<string>();
            var sb = new StringBuilder();
            var negate = false;
            var atStart = true;
            for (int i = 0; i < pattern.Length; i++)
            {
                var c = pattern[i];
                if (atStart && c == '~') { negate = true; atStart = false; continue; }
                atStart = false;
                switch (c)
                {
                    case '`':
                        if (i + 1 < pattern.Length) sb.Append(Regex.Escape(pattern[++i].ToString()));
                        break;
                    case ',':
                        alternatives.Add(Wrap(sb.ToString(), negate));
                        sb.Clear(); negate = false; atStart = true;
                        break;
                    case '*': sb.Append(".*"); break;
                    case '?': sb.Append('.'); break;
                    case '#': sb.Append("[0-9]"); break;
                    case '@': sb.Append("[A-Za-z]"); break;
                    case '.': sb.Append("[^A-Za-z0-9]"); break;
                    case '[':
                        {
                            var end = pattern.IndexOf(']', i + 1);
                            if (end < 0) { sb.Append(Regex.Escape("[")); break; }
                            var body = pattern.Substring(i + 1, end - i - 1);
                            var neg = body.StartsWith("~");
                            if (neg) body = body.Substring(1);
                            sb.Append('[').Append(neg ? "^" : "").Append(body.Replace("\\", "\\\\").Replace("^", "\\^")).Append(']');
                            i = end;
                            break;
                        }
                    default: sb.Append(Regex.Escape(c.ToString())); break;
                }
            }
            alternatives.Add(Wrap(sb.ToString(), negate));
            return string.Join("|", alternatives);
        }

        private static string Wrap(string body, bool negate) => negate ? "(?:^(?!(?:" + body + ")$).*$)" : "(?:^(?:" + body + ")$)";
    }
}
