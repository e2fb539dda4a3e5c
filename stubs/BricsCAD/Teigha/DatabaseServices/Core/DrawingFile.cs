// Stand-in for the BricsCAD .NET API (Teigha.DatabaseServices): plain in-memory replacement, BricsCAD can't be had here.
//
// DRAWING FILES (what ReadDwgFile, Database.Open and Database.Save read and write, whatever the
// extension: .dwg, .dwt, ...) are plain text:
//
//   DRAWING 1                                  first line (optional when written by hand)
//   HEADER                                     optional: drawing settings
//     clayer = #10                             the current layer (an id, see below)
//     handSeed = @200                          the next free handle
//   END
//   OBJECT 10 LayerTableRecord owner=2         one block per object: handle (hex), type name,
//     name = "Pipes"                           owner's handle (hex; may be left out)
//     color = { colorIndex = 3 }               then "field = value" lines, one per instance field
//     isLocked = true                          of the object (fields left out keep the value a
//   END                                        new object has)
//
// Values:
//   numbers           12, -0.5, 1.5E-07 (invariant culture); true / false; null
//   enums             by name (TextCenter) or number
//   strings           "text" with \" \\ \n \r \t \uXXXX escapes
//   object ids        #1A3 (the handle of another object in the file; #0 = ObjectId.Null;
//                     an unknown handle reads as ObjectId.Null)
//   handles           @1A3
//   points/vectors    (x,y,z) or (x,y) - any struct of plain numbers: its fields in order
//   typed values      (code, value): xdata and Xrecord data, e.g. (1001, "APP") (1070, 3) (1040, 2.5);
//                     the value is stored in its code's type (1070 → short, 40 → double, ...)
//   lists / arrays    [a, b, c] (commas optional, may span lines)
//   nested objects    { field = value  field = value } (commas optional, may span lines)
//   another type      !TypeName value  (e.g. an object-typed field: !Double 2.5, !String "x")
// Field names are the C# field names of the object's class and its bases (an auto-property
// field is named after the property); ";" starts a comment that runs to the end of the line.
//
// Objects are created with their parameterless constructor and only the fields present are
// set. After reading, whatever the file leaves out is made: the block table with *Model_Space
// and *Paper_Space, the layer table with layer "0", text style "Standard", linetypes
// ByBlock/ByLayer/Continuous, regapp "ACAD", the named-objects dictionary (the dictionary
// without owner that no other dictionary lists) with ACAD_GROUP and ACAD_MLEADERSTYLE. Records
// without a (known) owner go into the table of their kind, entities without one into model space
// (on layer "0" when they name no layer), multileader styles without one into ACAD_MLEADERSTYLE
// under their name; an object whose owner is a table or block is added to it when the owner
// doesn't list it. A dictionary lists its entries itself (which makes it their owner):
//   entries = [ { key = "ZALBENEX_SETTINGS", value = #40 } ].
//
// A minimal hand-written file:
//   OBJECT 10 LayerTableRecord
//     name = "Pipes"
//   END
//   OBJECT 20 TextStyleTableRecord
//     name = "Labels"
//   END
//   OBJECT 30 BlockTableRecord
//     name = "VALVE"
//   END
//   OBJECT 31 Circle owner=30
//     ...
//   END
//   OBJECT 40 DBDictionary
//     entries = [ { key = "ZALBENEX_SETTINGS" value = #41 } ]
//   END
//   OBJECT 41 DBDictionary owner=40
//     entries = [ { key = "LateralColor" value = #42 } ]
//   END
//   OBJECT 42 Xrecord owner=41
//     data = [ (1, "3") ]
//   END
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using Teigha.Runtime;

namespace Teigha.DatabaseServices
{
    internal static class DrawingFile
    {
        private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        /// <summary>Windows-style paths (backslashes) as the file system here wants them.</summary>
        internal static string MapPath(string path)
        {
            if (string.IsNullOrEmpty(path)) return path;
            if (Path.DirectorySeparatorChar == '/' && path.IndexOf('\\') >= 0) return path.Replace('\\', '/');
            return path;
        }

        // ============================================================== field names

        private static readonly Dictionary<Type, List<KeyValuePair<string, FieldInfo>>> NamedFields = new Dictionary<Type, List<KeyValuePair<string, FieldInfo>>>();

        private static string BaseName(FieldInfo f)
        {
            string n = f.Name;
            if (n.StartsWith("<", StringComparison.Ordinal))
            {
                int e = n.IndexOf('>');
                if (e > 1) return n.Substring(1, e - 1);
            }
            return n;
        }

        private static FieldInfo[] StructFields(Type t) =>
            t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).Where(f => !f.IsNotSerialized).ToArray();

        /// <summary>The state fields of a type with the names used in files.</summary>
        private static List<KeyValuePair<string, FieldInfo>> FieldsNamed(Type t)
        {
            lock (NamedFields)
            {
                if (NamedFields.TryGetValue(t, out var list)) return list;
                var fields = t.IsValueType ? StructFields(t) : FieldCopier.FieldsOf(t);
                var counts = fields.GroupBy(BaseName).ToDictionary(g => g.Key, g => g.Count());
                list = new List<KeyValuePair<string, FieldInfo>>();
                foreach (var f in fields)
                {
                    string n = BaseName(f);
                    if (counts[n] > 1 && f.DeclaringType != t &&
                        fields.Any(o => BaseName(o) == n && o.DeclaringType.IsSubclassOf(f.DeclaringType)))
                        n = f.DeclaringType.Name + "." + n;
                    list.Add(new KeyValuePair<string, FieldInfo>(n, f));
                }
                NamedFields[t] = list;
                return list;
            }
        }

        private static FieldInfo FindField(Type t, string name)
        {
            var list = FieldsNamed(t);
            foreach (var kv in list) if (kv.Key == name) return kv.Value;
            foreach (var kv in list) if (kv.Value.Name == name) return kv.Value;
            foreach (var kv in list) if (string.Equals(kv.Key, name, StringComparison.OrdinalIgnoreCase)) return kv.Value;
            return null;
        }

        // ============================================================== type names

        private static Dictionary<string, List<Type>> _typesByName;

        private static List<Type> TypesNamed(string name)
        {
            if (_typesByName == null)
            {
                var map = new Dictionary<string, List<Type>>(StringComparer.OrdinalIgnoreCase);
                foreach (var t in typeof(DrawingFile).Assembly.GetTypes())
                {
                    if (t.IsGenericTypeDefinition || t.Name.StartsWith("<", StringComparison.Ordinal)) continue;
                    if (!map.TryGetValue(t.Name, out var l)) map[t.Name] = l = new List<Type>();
                    l.Add(t);
                }
                _typesByName = map;
            }
            return _typesByName.TryGetValue(name, out var list) ? list : new List<Type>();
        }

        private static readonly Dictionary<string, Type> Resolved = new Dictionary<string, Type>();

        private static Type ResolveType(string name, Type mustDeriveFrom)
        {
            string key = name + "|" + mustDeriveFrom?.FullName;
            lock (Resolved)
            {
                if (Resolved.TryGetValue(key, out Type known)) return known;
                var found = ResolveTypeUncached(name, mustDeriveFrom);
                Resolved[key] = found;
                return found;
            }
        }

        private static Type ResolveTypeUncached(string name, Type mustDeriveFrom)
        {
            var t = Type.GetType(name, false);
            if (t == null && name.IndexOf('.') < 0) t = Type.GetType("System." + name, false);
            if (t == null)
                foreach (var asm in AppDomain.CurrentDomain.GetAssemblies())
                {
                    t = asm.GetType(name, false);
                    if (t != null) break;
                }
            if (t != null && (mustDeriveFrom == null || mustDeriveFrom.IsAssignableFrom(t))) return t;
            var candidates = TypesNamed(name).Where(c => mustDeriveFrom == null || mustDeriveFrom.IsAssignableFrom(c)).ToList();
            if (candidates.Count == 0) return null;
            return candidates.FirstOrDefault(c => c.Namespace == "Teigha.DatabaseServices") ?? candidates[0];
        }

        private static string TypeName(Type t)
        {
            if (t.Assembly == typeof(DrawingFile).Assembly && !t.IsNested && TypesNamed(t.Name).Count == 1) return t.Name;
            if (t.Assembly == typeof(object).Assembly && t.Namespace == "System") return t.Name;
            return t.Assembly == typeof(DrawingFile).Assembly || t.Assembly == typeof(object).Assembly ? t.FullName : t.AssemblyQualifiedName;
        }

        // ============================================================== writing

        private static readonly Dictionary<Type, object> Defaults = new Dictionary<Type, object>();

        private static object DefaultOf(Type t)
        {
            lock (Defaults)
            {
                if (!Defaults.TryGetValue(t, out object d))
                {
                    try { d = FieldCopier.CreateInstance(t); } catch (System.Exception) { d = null; }
                    Defaults[t] = d;
                }
                return d;
            }
        }

        /// <summary>
        /// This produces text in the format described above, not the binary DWG that BricsCAD
        /// saves. Only this stub's reader can load what it writes.
        /// </summary>
        internal static string Write(Database db)
        {
            var sb = new StringBuilder();
            sb.Append("DRAWING 1\n");
            db._header.handSeed = new Handle(db.HandSeed);
            sb.Append("HEADER\n");
            WriteFields(sb, db._header, "  ", db);
            sb.Append("END\n");
            foreach (var obj in db.AllObjects)
            {
                if (obj.IsErased) continue;
                sb.Append("OBJECT ").Append(obj.Handle.ToString()).Append(' ').Append(TypeName(obj.GetType()));
                var owner = obj.OwnerId;
                if (owner.IsValid && owner.Database == db && !owner.IsErased) sb.Append(" owner=").Append(owner.Handle.ToString());
                sb.Append('\n');
                WriteFields(sb, obj, "  ", db);
                sb.Append("END\n");
            }
            return sb.ToString();
        }

        private static void WriteFields(StringBuilder sb, object obj, string indent, Database db)
        {
            var t = obj.GetType();
            object def = DefaultOf(t);
            foreach (var kv in FieldsNamed(t))
            {
                var f = kv.Value;
                string text = ValueText(f.GetValue(obj), f.FieldType, indent, db);
                if (def != null && ValueText(f.GetValue(def), f.FieldType, indent, db) == text) continue;
                sb.Append(indent).Append(kv.Key).Append(" = ").Append(text).Append('\n');
            }
        }

        private static bool IsNumericStruct(Type t)
        {
            if (!t.IsValueType || t.IsPrimitive || t.IsEnum) return false;
            var fields = StructFields(t);
            return fields.Length > 0 && fields.All(f => f.FieldType == typeof(double) || f.FieldType == typeof(float) ||
                                                      f.FieldType == typeof(int) || f.FieldType == typeof(short) || f.FieldType == typeof(long));
        }

        private static bool IsSimple(object v) =>
            v == null || v is string || v is ObjectId || v is Handle || v.GetType().IsPrimitive || v.GetType().IsEnum || IsNumericStruct(v.GetType());

        internal static string Quote(string s)
        {
            var sb = new StringBuilder("\"");
            foreach (char c in s)
            {
                switch (c)
                {
                    case '"': sb.Append("\\\""); break;
                    case '\\': sb.Append("\\\\"); break;
                    case '\n': sb.Append("\\n"); break;
                    case '\r': sb.Append("\\r"); break;
                    case '\t': sb.Append("\\t"); break;
                    default:
                        if (char.IsControl(c)) sb.Append("\\u").Append(((int)c).ToString("X4", Inv));
                        else sb.Append(c);
                        break;
                }
            }
            return sb.Append('"').ToString();
        }

        private static string ValueText(object v, Type declared, string indent, Database db)
        {
            if (v == null) return "null";
            var t = v.GetType();
            var underlying = Nullable.GetUnderlyingType(declared) ?? declared;
            string prefix = t != underlying && !(v is TypedValue) ? "!" + TypeName(t) + " " : "";
            return prefix + PlainText(v, indent, db);
        }

        private static string PlainText(object v, string indent, Database db)
        {
            switch (v)
            {
                case null: return "null";
                case string s: return Quote(s);
                case char c: return Quote(c.ToString());
                case bool b: return b ? "true" : "false";
                case double d: return d.ToString("R", Inv);
                case float fl: return fl.ToString("R", Inv);
                case ObjectId id: return id.IsValid && id.Database == db && !id.IsErased ? "#" + id.Handle.ToString() : "#0";
                case Handle h: return "@" + h.ToString();
                case TypedValue tv: return "(" + tv.TypeCode.ToString(Inv) + ", " + LooseText(tv.Value, indent, db) + ")";
            }
            var t = v.GetType();
            if (t.IsEnum) return Enum.IsDefined(t, v) ? v.ToString() : System.Convert.ToInt64(v, Inv).ToString(Inv);
            if (t.IsPrimitive || v is decimal) return System.Convert.ToString(v, Inv);
            if (v is IList list && (t.IsArray || (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))))
            {
                Type elem = t.IsArray ? t.GetElementType() : t.GetGenericArguments()[0];
                var items = new List<string>();
                bool multiline = list.Count > 8;
                foreach (var item in list)
                {
                    if (!IsSimple(item)) multiline = true;
                    items.Add(ValueText(item, elem, indent + "  ", db));
                }
                if (items.Count == 0) return "[]";
                if (!multiline) return "[" + string.Join(", ", items) + "]";
                return "[\n" + string.Join("\n", items.Select(i => indent + "  " + i)) + "\n" + indent + "]";
            }
            if (IsNumericStruct(t))
                return "(" + string.Join(", ", StructFields(t).Select(f => PlainText(f.GetValue(v), indent, db))) + ")";
            var sb = new StringBuilder();
            WriteFields(sb, v, indent + "  ", db);
            var lines = sb.ToString().Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
            if (lines.Length == 0) return "{ }";
            string flat = "{ " + string.Join(", ", lines.Select(l => l.Trim())) + " }";
            if (flat.Length <= 100 && lines.All(l => l.StartsWith(indent + "  ", StringComparison.Ordinal) && !l.StartsWith(indent + "   ", StringComparison.Ordinal)))
                return flat;
            return "{\n" + sb + indent + "}";
        }

        private static string DoubleText(double d)
        {
            string s = d.ToString("R", Inv);
            return s.IndexOfAny(new[] { '.', 'E', 'N', 'I' }) >= 0 ? s : s + ".0";
        }

        /// <summary>A value whose type the reader finds from the text itself (typed values).</summary>
        private static string LooseText(object v, string indent, Database db)
        {
            switch (v)
            {
                case null: return "null";
                case string s: return Quote(s);
                case bool b: return b ? "true" : "false";
                case double d: return DoubleText(d);
                case float f: return "!Single " + f.ToString("R", Inv);
                case ObjectId id: return PlainText(id, indent, db);
            }
            var t = v.GetType();
            if (t.IsPrimitive && !(v is char)) return System.Convert.ToString(v, Inv);
            return "!" + TypeName(t) + " " + PlainText(v, indent, db);
        }

        // ============================================================== tokens

        private enum Kind { Word, Str, Punct, Newline, End }

        private struct Token
        {
            internal Kind Kind;
            internal string Text;
            internal int Line;
            public override string ToString() => Kind == Kind.Newline ? "end of line" : Kind == Kind.End ? "end of file" : "'" + Text + "'";
        }

        private const string PunctChars = "={}[](),#@!";

        private static List<Token> Tokenize(string text)
        {
            var tokens = new List<Token>();
            int line = 1, i = 0;
            while (i < text.Length)
            {
                char c = text[i];
                if (c == '\n') { tokens.Add(new Token { Kind = Kind.Newline, Text = "\n", Line = line }); line++; i++; continue; }
                if (char.IsWhiteSpace(c)) { i++; continue; }
                if (c == ';') { while (i < text.Length && text[i] != '\n') i++; continue; }
                if (PunctChars.IndexOf(c) >= 0) { tokens.Add(new Token { Kind = Kind.Punct, Text = c.ToString(), Line = line }); i++; continue; }
                if (c == '"')
                {
                    var sb = new StringBuilder();
                    int start = line;
                    i++;
                    while (true)
                    {
                        if (i >= text.Length) throw Error(start, "unterminated string");
                        char d = text[i++];
                        if (d == '"') break;
                        if (d == '\n') line++;
                        if (d != '\\') { sb.Append(d); continue; }
                        if (i >= text.Length) throw Error(start, "unterminated string");
                        char e = text[i++];
                        switch (e)
                        {
                            case 'n': sb.Append('\n'); break;
                            case 'r': sb.Append('\r'); break;
                            case 't': sb.Append('\t'); break;
                            case 'u':
                                if (i + 4 > text.Length) throw Error(line, "bad \\u escape");
                                sb.Append((char)int.Parse(text.Substring(i, 4), NumberStyles.HexNumber, Inv));
                                i += 4;
                                break;
                            default: sb.Append(e); break;
                        }
                    }
                    tokens.Add(new Token { Kind = Kind.Str, Text = sb.ToString(), Line = start });
                    continue;
                }
                int s0 = i;
                while (i < text.Length && !char.IsWhiteSpace(text[i]) && PunctChars.IndexOf(text[i]) < 0 && text[i] != '"' && text[i] != ';') i++;
                tokens.Add(new Token { Kind = Kind.Word, Text = text.Substring(s0, i - s0), Line = line });
            }
            tokens.Add(new Token { Kind = Kind.End, Text = "", Line = line });
            return tokens;
        }

        private static Runtime.Exception Error(int line, string message) =>
            new Runtime.Exception(ErrorStatus.InvalidInput, "Drawing file, line " + line.ToString(Inv) + ": " + message);

        // ============================================================== syntax tree

        private abstract class Node { internal int Line; }
        private sealed class NullNode : Node { }
        private sealed class StrNode : Node { internal string Text; }
        private sealed class WordNode : Node { internal string Text; }
        private sealed class IdNode : Node { internal string Hex; }
        private sealed class HandleNode : Node { internal string Hex; }
        private sealed class TupleNode : Node { internal List<Node> Items = new List<Node>(); }
        private sealed class ListNode : Node { internal List<Node> Items = new List<Node>(); }
        private sealed class ObjNode : Node { internal List<KeyValuePair<string, Node>> Fields = new List<KeyValuePair<string, Node>>(); }
        private sealed class TypedNode : Node { internal string TypeName; internal Node Inner; }

        private sealed class Block
        {
            internal int Line;
            internal long Handle;
            internal string TypeName;
            internal long Owner;
            internal List<KeyValuePair<string, Node>> Fields = new List<KeyValuePair<string, Node>>();
        }

        private sealed class Parser
        {
            private readonly List<Token> _t;
            private int _p;

            internal Parser(List<Token> tokens) { _t = tokens; }

            private Token Peek => _t[_p];
            private Token Next() => _t[_p++];

            private void SkipNewlines() { while (Peek.Kind == Kind.Newline) _p++; }

            private bool IsPunct(string p) => Peek.Kind == Kind.Punct && Peek.Text == p;

            private Token Expect(Kind kind, string text = null)
            {
                var tok = Next();
                if (tok.Kind != kind || (text != null && tok.Text != text))
                    throw Error(tok.Line, "expected " + (text ?? kind.ToString().ToLowerInvariant()) + ", found " + tok);
                return tok;
            }

            private static long Hex(Token tok)
            {
                string s = tok.Text.StartsWith("0x", StringComparison.OrdinalIgnoreCase) ? tok.Text.Substring(2) : tok.Text;
                if (!long.TryParse(s, NumberStyles.HexNumber, Inv, out long v)) throw Error(tok.Line, "bad handle " + tok);
                return v;
            }

            internal void ParseFile(out List<KeyValuePair<string, Node>> header, out List<Block> blocks)
            {
                header = new List<KeyValuePair<string, Node>>();
                blocks = new List<Block>();
                while (true)
                {
                    SkipNewlines();
                    if (Peek.Kind == Kind.End) break;
                    var word = Expect(Kind.Word);
                    switch (word.Text.ToUpperInvariant())
                    {
                        case "DRAWING":
                            while (Peek.Kind != Kind.Newline && Peek.Kind != Kind.End) _p++;
                            break;
                        case "HEADER":
                            header.AddRange(ParseFields());
                            break;
                        case "OBJECT":
                        {
                            var b = new Block { Line = word.Line };
                            b.Handle = Hex(Expect(Kind.Word));
                            if (b.Handle <= 0) throw Error(word.Line, "handle must be above 0");
                            b.TypeName = Expect(Kind.Word).Text;
                            while (Peek.Kind != Kind.Newline && Peek.Kind != Kind.End)
                            {
                                var attr = Expect(Kind.Word);
                                Expect(Kind.Punct, "=");
                                if (IsPunct("#")) _p++;
                                var val = Expect(Kind.Word);
                                if (attr.Text.Equals("owner", StringComparison.OrdinalIgnoreCase)) b.Owner = Hex(val);
                                else throw Error(attr.Line, "unknown attribute " + attr);
                            }
                            b.Fields = ParseFields();
                            blocks.Add(b);
                            break;
                        }
                        default:
                            throw Error(word.Line, "expected OBJECT or HEADER, found " + word);
                    }
                }
            }

            private List<KeyValuePair<string, Node>> ParseFields()
            {
                var fields = new List<KeyValuePair<string, Node>>();
                while (true)
                {
                    SkipNewlines();
                    var name = Expect(Kind.Word);
                    if (name.Text.Equals("END", StringComparison.OrdinalIgnoreCase)) return fields;
                    Expect(Kind.Punct, "=");
                    fields.Add(new KeyValuePair<string, Node>(name.Text, ParseValue()));
                }
            }

            private Node ParseValue()
            {
                SkipNewlines();
                var tok = Next();
                switch (tok.Kind)
                {
                    case Kind.Str: return new StrNode { Text = tok.Text, Line = tok.Line };
                    case Kind.Word:
                        return tok.Text == "null" ? (Node)new NullNode { Line = tok.Line } : new WordNode { Text = tok.Text, Line = tok.Line };
                    case Kind.Punct:
                        switch (tok.Text)
                        {
                            case "#": return new IdNode { Hex = Expect(Kind.Word).Text, Line = tok.Line };
                            case "@": return new HandleNode { Hex = Expect(Kind.Word).Text, Line = tok.Line };
                            case "!": return new TypedNode { TypeName = Expect(Kind.Word).Text, Inner = ParseValue(), Line = tok.Line };
                            case "(":
                            {
                                var n = new TupleNode { Line = tok.Line };
                                ParseItems(")", n.Items);
                                return n;
                            }
                            case "[":
                            {
                                var n = new ListNode { Line = tok.Line };
                                ParseItems("]", n.Items);
                                return n;
                            }
                            case "{":
                            {
                                var n = new ObjNode { Line = tok.Line };
                                while (true)
                                {
                                    SkipNewlines();
                                    if (IsPunct(",")) { _p++; continue; }
                                    if (IsPunct("}")) { _p++; return n; }
                                    var name = Expect(Kind.Word);
                                    Expect(Kind.Punct, "=");
                                    n.Fields.Add(new KeyValuePair<string, Node>(name.Text, ParseValue()));
                                }
                            }
                        }
                        break;
                }
                throw Error(tok.Line, "unexpected " + tok);
            }

            private void ParseItems(string close, List<Node> items)
            {
                while (true)
                {
                    SkipNewlines();
                    if (IsPunct(",")) { _p++; continue; }
                    if (IsPunct(close)) { _p++; return; }
                    if (Peek.Kind == Kind.End) throw Error(Peek.Line, "missing " + close);
                    items.Add(ParseValue());
                }
            }
        }

        // ============================================================== reading

        internal static void Load(Database db, string text)
        {
            // Only this stub's text format can be read here. A binary .dwg saved by BricsCAD is
            // rejected with an exception, whereas BricsCAD itself reads such files.
            var parser = new Parser(Tokenize(text));
            parser.ParseFile(out var header, out var blocks);

            var types = new List<Type>();
            foreach (var b in blocks)
            {
                var t = ResolveType(b.TypeName, typeof(DBObject));
                if (t == null || t.IsAbstract) throw Error(b.Line, "unknown object type " + b.TypeName);
                types.Add(t);
            }
            var seen = new HashSet<long>();
            foreach (var b in blocks)
                if (!seen.Add(b.Handle)) throw Error(b.Line, "handle " + b.Handle.ToString("X", Inv) + " used twice");

            db.Clear();
            try
            {
                var objects = new List<DBObject>();
                for (int i = 0; i < blocks.Count; i++)
                {
                    var obj = (DBObject)FieldCopier.CreateInstance(types[i]);
                    db.AddObject(obj, ObjectId.Null, blocks[i].Handle, false);
                    objects.Add(obj);
                }
                for (int i = 0; i < blocks.Count; i++)
                {
                    var b = blocks[i];
                    var obj = objects[i];
                    if (b.Owner > 0 && db._byHandle.TryGetValue(b.Owner, out DbSlot os)) obj._ownerId = new ObjectId(os);
                    SetFields(obj, b.Fields, db);
                }
                SetFields(db._header, header, db);
                db.SetHandSeed(Math.Max(db._header.handSeed.Value, blocks.Count == 0 ? 0 : blocks.Max(b => b.Handle) + 1));
            }
            finally
            {
                db.EnsureStandardObjects();
            }
        }

        private static void SetFields(object obj, List<KeyValuePair<string, Node>> fields, Database db)
        {
            var t = obj.GetType();
            foreach (var kv in fields)
            {
                var f = FindField(t, kv.Key);
                if (f == null) throw Error(kv.Value.Line, "no field " + kv.Key + " in " + t.Name);
                f.SetValue(obj, Convert(kv.Value, f.FieldType, db));
            }
        }

        private static object Convert(Node node, Type target, Database db)
        {
            if (node is TypedNode typed)
            {
                var t = ResolveType(typed.TypeName, null);
                if (t == null) throw Error(node.Line, "unknown type " + typed.TypeName);
                return Convert(typed.Inner, t, db);
            }
            var nullable = Nullable.GetUnderlyingType(target);
            if (node is NullNode)
            {
                if (target.IsValueType && nullable == null) return Activator.CreateInstance(target);
                return null;
            }
            if (nullable != null) target = nullable;
            try
            {
                if (target == typeof(ObjectId)) return IdOf(node, db);
                if (target == typeof(Handle))
                {
                    string hex = node is HandleNode h ? h.Hex : node is WordNode w ? w.Text : node is StrNode s ? s.Text : null;
                    if (hex == null) throw Error(node.Line, "expected a handle");
                    return new Handle(long.Parse(hex, NumberStyles.HexNumber, Inv));
                }
                if (target == typeof(string)) return Text(node);
                if (target == typeof(char)) { var s = Text(node); return s.Length == 0 ? '\0' : s[0]; }
                if (target == typeof(bool)) return bool.Parse(Text(node));
                if (target.IsEnum) return Enum.Parse(target, Text(node), true);
                if (target == typeof(double)) return double.Parse(Text(node), NumberStyles.Float, Inv);
                if (target == typeof(float)) return float.Parse(Text(node), NumberStyles.Float, Inv);
                if (target == typeof(decimal)) return decimal.Parse(Text(node), NumberStyles.Float, Inv);
                if (target.IsPrimitive) return System.Convert.ChangeType(decimal.Parse(Text(node), NumberStyles.Float, Inv), target, Inv);
                if (target == typeof(TypedValue))
                {
                    if (!(node is TupleNode tn) || tn.Items.Count < 1 || tn.Items.Count > 2) throw Error(node.Line, "expected (code, value)");
                    int code = int.Parse(Text(tn.Items[0]), NumberStyles.Integer, Inv);
                    object value = tn.Items.Count == 2 ? Loose(tn.Items[1], db) : null;
                    return GroupCodes.Normalize(new TypedValue(code, value));
                }
                if (target.IsArray)
                {
                    var items = Items(node);
                    var arr = Array.CreateInstance(target.GetElementType(), items.Count);
                    for (int i = 0; i < items.Count; i++) arr.SetValue(Convert(items[i], target.GetElementType(), db), i);
                    return arr;
                }
                if (target.IsGenericType && target.GetGenericTypeDefinition() == typeof(List<>))
                {
                    var list = (IList)Activator.CreateInstance(target);
                    foreach (var item in Items(node)) list.Add(Convert(item, target.GetGenericArguments()[0], db));
                    return list;
                }
                if (target == typeof(object) || target.IsAbstract || target.IsInterface)
                {
                    if (node is ObjNode) throw Error(node.Line, "give the type of this object: !TypeName { ... }");
                    return Loose(node, db);
                }
                if (node is TupleNode tuple && target.IsValueType)
                {
                    object box = Activator.CreateInstance(target);
                    var fields = StructFields(target);
                    if (tuple.Items.Count > fields.Length) throw Error(node.Line, "too many values for " + target.Name);
                    for (int i = 0; i < tuple.Items.Count; i++) fields[i].SetValue(box, Convert(tuple.Items[i], fields[i].FieldType, db));
                    return box;
                }
                if (node is ObjNode obj)
                {
                    object instance = target.IsValueType ? Activator.CreateInstance(target) : FieldCopier.CreateInstance(target);
                    SetFields(instance, obj.Fields, db);
                    return instance;
                }
            }
            catch (Runtime.Exception) { throw; }
            catch (System.Exception e) when (e is FormatException || e is OverflowException || e is ArgumentException || e is InvalidCastException)
            {
                throw Error(node.Line, "bad " + target.Name + " value (" + e.Message + ")");
            }
            throw Error(node.Line, "can't read a " + target.Name + " from this value");
        }

        private static List<Node> Items(Node node)
        {
            if (node is ListNode l) return l.Items;
            if (node is TupleNode t) return t.Items;
            throw Error(node.Line, "expected a list [ ... ]");
        }

        private static string Text(Node node)
        {
            if (node is StrNode s) return s.Text;
            if (node is WordNode w) return w.Text;
            throw Error(node.Line, "expected a value");
        }

        private static ObjectId IdOf(Node node, Database db)
        {
            string hex = node is IdNode i ? i.Hex : node is WordNode w ? w.Text : null;
            if (hex == null) throw Error(node.Line, "expected an object id #handle");
            long h = long.Parse(hex, NumberStyles.HexNumber, Inv);
            return h != 0 && db._byHandle.TryGetValue(h, out DbSlot slot) ? new ObjectId(slot) : ObjectId.Null;
        }

        /// <summary>A value typed by its own text: string, bool, integer (int, else long) or
        /// number (double), id, point.</summary>
        private static object Loose(Node node, Database db)
        {
            switch (node)
            {
                case NullNode _: return null;
                case StrNode s: return s.Text;
                case IdNode _: return IdOf(node, db);
                case HandleNode _: return Convert(node, typeof(Handle), db);
                case TypedNode _: return Convert(node, typeof(object), db);
                case TupleNode t when t.Items.Count == 2: return Convert(node, typeof(Geometry.Point2d), db);
                case TupleNode t when t.Items.Count == 3: return Convert(node, typeof(Geometry.Point3d), db);
                case WordNode w:
                    if (w.Text == "true" || w.Text == "false") return w.Text == "true";
                    if (int.TryParse(w.Text, NumberStyles.Integer, Inv, out int iv)) return iv;
                    if (long.TryParse(w.Text, NumberStyles.Integer, Inv, out long lv)) return lv;
                    if (double.TryParse(w.Text, NumberStyles.Float, Inv, out double dv)) return dv;
                    throw Error(node.Line, "bad value " + w.Text);
            }
            throw Error(node.Line, "can't read this value here");
        }
    }
}
