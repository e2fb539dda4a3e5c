// Stand-in for the BricsCAD .NET API (Teigha.DatabaseServices): plain in-memory replacement, BricsCAD can't be had here.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Teigha.Geometry;
using Teigha.Runtime;

namespace Teigha.DatabaseServices
{
    /// <summary>
    /// Only a few of the real DxfCode members are declared in this stub, so any other group code
    /// has to be given as a plain number or cast from int. The members that are declared carry the
    /// same values as in the library.
    /// </summary>
    public enum DxfCode
    {
        Invalid = -9999,
        Operator = -4,
        Start = 0,
        Text = 1,
        BlockName = 2,
        ShapeName = 2,
        LinetypeName = 6,
        TextStyleName = 7,
        LayerName = 8,
        XCoordinate = 10,
        Real = 40,
        TxtSize = 40,
        Int16 = 70,
        Color = 62,
        ViewportVisibility = 67,
        Int32 = 90,
        Subclass = 100,
        Handle = 105,
        Bool = 290,
        ExtendedDataAsciiString = 1000,
        ExtendedDataRegAppName = 1001,
        ExtendedDataHandle = 1005,
        ExtendedDataReal = 1040,
        ExtendedDataInteger16 = 1070,
        ExtendedDataInteger32 = 1071,
    }

    /// <summary>A DXF group code with its value.</summary>
    public partial struct TypedValue : IEquatable<TypedValue>
    {
        private readonly short typeCode;
        private readonly object value;

        public TypedValue(int typeCode, object value)
        {
            this.typeCode = (short)typeCode;
            this.value = value;
        }

        public short TypeCode => typeCode;

        public object Value => value;

        public bool Equals(TypedValue other) => typeCode == other.typeCode && Equals(value, other.value);
        public override bool Equals(object obj) => obj is TypedValue t && Equals(t);
        public override int GetHashCode() => typeCode ^ (value?.GetHashCode() ?? 0);

        public override string ToString() =>
            "(" + typeCode.ToString(CultureInfo.InvariantCulture) + "," + Convert.ToString(value, CultureInfo.InvariantCulture) + ")";
    }

    public partial class ResultBuffer : DisposableWrapper, IEnumerable
    {
        private readonly List<TypedValue> _values = new List<TypedValue>();

        public ResultBuffer() { }

        public ResultBuffer(params TypedValue[] values) { if (values != null) _values.AddRange(values); }

        public void Add(TypedValue value) => _values.Add(value);

        public TypedValue[] AsArray() => _values.ToArray();

        public ResultBufferEnumerator GetEnumerator() => new ResultBufferEnumerator(_values);

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        internal List<TypedValue> Values => _values;

        public override bool Equals(object obj) => obj is ResultBuffer rb && rb._values.SequenceEqual(_values);

        public override int GetHashCode() => _values.Count;

        public override string ToString() => "(" + string.Join(",", _values.Select(v => v.ToString())) + ")";
    }

    public partial class ResultBufferEnumerator : IEnumerator
    {
        private readonly List<TypedValue> _values;
        private int _index = -1;

        internal ResultBufferEnumerator(List<TypedValue> values) { _values = values; }

        public TypedValue Current
        {
            get
            {
                if (_index < 0 || _index >= _values.Count) throw new InvalidOperationException();
                return _values[_index];
            }
        }

        object IEnumerator.Current => Current;

        public bool MoveNext() => ++_index < _values.Count;

        public void Reset() => _index = -1;
    }

    /// <summary>Storage rules of group-code values: every value is kept in its code's type.</summary>
    internal static class GroupCodes
    {
        internal enum Kind { String, Double, Int16, Int32, Int64, Bool, Point, Handle, Any }

        internal static Kind KindOf(int code)
        {
            if (code < 0) return Kind.Any;
            if (code <= 9) return Kind.String;
            if (code <= 39) return Kind.Point;
            if (code <= 59) return Kind.Double;
            if (code <= 79) return Kind.Int16;
            if (code <= 99) return Kind.Int32;
            if (code <= 102) return Kind.String;
            if (code == 105) return Kind.Handle;
            if (code >= 110 && code <= 139) return Kind.Point;
            if (code >= 140 && code <= 149) return Kind.Double;
            if (code >= 160 && code <= 169) return Kind.Int64;
            if (code >= 170 && code <= 179) return Kind.Int16;
            if (code >= 210 && code <= 239) return Kind.Double;
            if (code >= 270 && code <= 289) return Kind.Int16;
            if (code >= 290 && code <= 299) return Kind.Bool;
            if (code >= 300 && code <= 309) return Kind.String;
            if (code >= 310 && code <= 319) return Kind.Any;
            if (code >= 320 && code <= 369) return Kind.Handle;
            if (code >= 370 && code <= 389) return Kind.Int16;
            if (code >= 390 && code <= 399) return Kind.Handle;
            if (code >= 400 && code <= 409) return Kind.Int16;
            if (code >= 410 && code <= 419) return Kind.String;
            if (code >= 420 && code <= 429) return Kind.Int32;
            if (code >= 430 && code <= 439) return Kind.String;
            if (code >= 440 && code <= 459) return Kind.Int32;
            if (code >= 460 && code <= 469) return Kind.Double;
            if (code >= 470 && code <= 479) return Kind.String;
            if (code == 999) return Kind.String;
            if (code >= 1000 && code <= 1003) return Kind.String;
            if (code == 1004) return Kind.Any;
            if (code == 1005) return Kind.String;
            if (code >= 1010 && code <= 1039) return Kind.Point;
            if (code >= 1040 && code <= 1042) return Kind.Double;
            if (code >= 1060 && code <= 1070) return Kind.Int16;
            if (code == 1071) return Kind.Int32;
            return Kind.Any;
        }

        /// <summary>The value converted to the type its code stores (1040 → double, 1070 → short,
        /// 1071 → int, 1000 → string, ...). A value that can't be converted throws InvalidInput.</summary>
        internal static TypedValue Normalize(TypedValue tv)
        {
            object v = tv.Value;
            if (v == null) return tv;
            try
            {
                switch (KindOf(tv.TypeCode))
                {
                    case Kind.String: v = v is string ? v : Convert.ToString(v, CultureInfo.InvariantCulture); break;
                    case Kind.Double: v = v is double ? v : Convert.ToDouble(v, CultureInfo.InvariantCulture); break;
                    case Kind.Int16: v = v is short ? v : Convert.ToInt16(v, CultureInfo.InvariantCulture); break;
                    case Kind.Int32: v = v is int ? v : Convert.ToInt32(v, CultureInfo.InvariantCulture); break;
                    case Kind.Int64: v = v is long ? v : Convert.ToInt64(v, CultureInfo.InvariantCulture); break;
                    case Kind.Bool: v = v is bool ? v : Convert.ToBoolean(v, CultureInfo.InvariantCulture); break;
                    case Kind.Handle: if (v is ObjectId id) v = id; else if (!(v is string)) v = Convert.ToString(v, CultureInfo.InvariantCulture); break;
                    case Kind.Point:
                        if (v is Point2d p2) v = new Point3d(p2.X, p2.Y, 0);
                        break;
                }
            }
            catch (System.Exception e) when (e is FormatException || e is InvalidCastException || e is OverflowException)
            {
                throw new Runtime.Exception(ErrorStatus.InvalidInput);
            }
            return new TypedValue(tv.TypeCode, v);
        }
    }

    /// <summary>XData as the CAD keeps it: sections per registered application.</summary>
    internal static class XDataRules
    {
        internal const int AppCode = 1001;

        internal static List<TypedValue> Section(List<TypedValue> xdata, string app)
        {
            List<TypedValue> result = null;
            foreach (var tv in xdata)
            {
                if (tv.TypeCode == AppCode)
                {
                    if (result != null) break;
                    if (string.Equals(Convert.ToString(tv.Value, CultureInfo.InvariantCulture), app, StringComparison.OrdinalIgnoreCase))
                        result = new List<TypedValue> { tv };
                }
                else if (result != null) result.Add(tv);
            }
            return result;
        }

        private static List<KeyValuePair<string, List<TypedValue>>> Split(IEnumerable<TypedValue> values, bool strict)
        {
            var sections = new List<KeyValuePair<string, List<TypedValue>>>();
            foreach (var tv in values)
            {
                if (tv.TypeCode == AppCode)
                {
                    string name = Convert.ToString(tv.Value, CultureInfo.InvariantCulture);
                    if (string.IsNullOrEmpty(name)) throw new Runtime.Exception(ErrorStatus.InvalidInput);
                    sections.Add(new KeyValuePair<string, List<TypedValue>>(name, new List<TypedValue>()));
                }
                else
                {
                    if (tv.TypeCode < 1000 || tv.TypeCode > 1071)
                        throw new Runtime.Exception(ErrorStatus.BadDxfSequence);
                    if (sections.Count == 0)
                    {
                        if (strict) throw new Runtime.Exception(ErrorStatus.BadDxfSequence);
                        continue;
                    }
                    sections[sections.Count - 1].Value.Add(GroupCodes.Normalize(tv));
                }
            }
            return sections;
        }

        /// <summary>
        /// New XData of an object: each application in the new buffer replaces its own section
        /// (a lone (1001, app) removes it); the other applications' sections stay. Writing an
        /// application that isn't registered in the RegAppTable throws.
        /// </summary>
        internal static List<TypedValue> Merge(List<TypedValue> current, ResultBuffer incoming, Database db)
        {
            if (incoming == null) return current;
            var newSections = Split(incoming.Values, true);
            if (db != null)
                foreach (var s in newSections)
                    if (s.Value.Count > 0 && !db.IsRegApp(s.Key))
                        throw new Runtime.Exception(ErrorStatus.RegisteredApplicationIdNotFound);
            var sections = current == null ? new List<KeyValuePair<string, List<TypedValue>>>() : Split(current, false);
            foreach (var s in newSections)
            {
                int i = sections.FindIndex(x => string.Equals(x.Key, s.Key, StringComparison.OrdinalIgnoreCase));
                if (s.Value.Count == 0)
                {
                    if (i >= 0) sections.RemoveAt(i);
                }
                else if (i >= 0) sections[i] = s;
                else sections.Add(s);
            }
            var result = new List<TypedValue>();
            foreach (var s in sections)
            {
                result.Add(new TypedValue(AppCode, s.Key));
                result.AddRange(s.Value);
            }
            return result.Count == 0 ? null : result;
        }
    }
}
