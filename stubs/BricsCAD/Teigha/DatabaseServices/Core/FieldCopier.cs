// Stand-in for the BricsCAD .NET API (Teigha.DatabaseServices): plain in-memory replacement, BricsCAD can't be had here.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;

namespace Teigha.DatabaseServices
{
    /// <summary>
    /// Reflection over an object's state: its instance fields (all levels, [NonSerialized] ones
    /// skipped). Used for roll-back snapshots, clones and the drawing files.
    /// </summary>
    internal static class FieldCopier
    {
        private static readonly ConcurrentDictionary<Type, FieldInfo[]> StateFields = new ConcurrentDictionary<Type, FieldInfo[]>();
        private static readonly ConcurrentDictionary<Type, bool> PureStructs = new ConcurrentDictionary<Type, bool>();

        /// <summary>The state fields of a type, base class first.</summary>
        internal static FieldInfo[] FieldsOf(Type type) => StateFields.GetOrAdd(type, t =>
        {
            var chain = new List<Type>();
            for (var c = t; c != null && c != typeof(object) && c != typeof(ValueType); c = c.BaseType) chain.Insert(0, c);
            var result = new List<FieldInfo>();
            foreach (var c in chain)
                foreach (var f in c.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsNotSerialized || f.IsLiteral) continue;
                    if (typeof(Delegate).IsAssignableFrom(f.FieldType)) continue;
                    result.Add(f);
                }
            return result.ToArray();
        });

        private static bool IsAtomic(Type t) =>
            t.IsPrimitive || t.IsEnum || t == typeof(string) || t == typeof(decimal) || t == typeof(DateTime) ||
            t == typeof(ObjectId) || t == typeof(Handle) || t == typeof(IntPtr) || typeof(Type).IsAssignableFrom(t);

        /// <summary>A struct whose fields are all plain values: copying the value copies it fully.</summary>
        private static bool IsPure(Type t) => PureStructs.GetOrAdd(t, tt =>
        {
            if (IsAtomic(tt)) return true;
            if (!tt.IsValueType) return false;
            foreach (var f in tt.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                if (f.FieldType != tt && !(f.FieldType.IsValueType && IsPure(f.FieldType))) return false;
            return true;
        });

        internal static object CreateInstance(Type t)
        {
            try { return Activator.CreateInstance(t, true); }
            catch (MissingMethodException) { return FormatterServices.GetUninitializedObject(t); }
        }

        internal static object DeepCopy(object value)
        {
            if (value == null) return null;
            var t = value.GetType();
            if (IsAtomic(t) || value is Runtime.RXClass || value is Delegate) return value;
            if (t.IsValueType)
            {
                if (IsPure(t)) return value;
                object box = FormatterServices.GetUninitializedObject(t);
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                    f.SetValue(box, DeepCopy(f.GetValue(value)));
                return box;
            }
            if (t.IsArray)
            {
                var src = (Array)value;
                var copy = Array.CreateInstance(t.GetElementType(), src.Length);
                for (int i = 0; i < src.Length; i++) copy.SetValue(DeepCopy(src.GetValue(i)), i);
                return copy;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var list = (IList)Activator.CreateInstance(t);
                foreach (var item in (IList)value) list.Add(DeepCopy(item));
                return list;
            }
            if (value is DBObject dbo && dbo._slot != null) return value; // a database object is referred to, not copied
            return DeepCopyObject(value);
        }

        /// <summary>A new instance of the object's type with deep copies of its state fields.</summary>
        internal static object DeepCopyObject(object source)
        {
            var t = source.GetType();
            var copy = CreateInstance(t);
            foreach (var f in FieldsOf(t)) f.SetValue(copy, DeepCopy(f.GetValue(source)));
            if (copy is Runtime.DisposableWrapper w) w.ResetWrapperState();
            return copy;
        }

        /// <summary>Copies the state of one object onto another of the same type.</summary>
        internal static void CopyState(object source, object target)
        {
            foreach (var f in FieldsOf(source.GetType())) f.SetValue(target, DeepCopy(f.GetValue(source)));
        }

        internal static object[] Capture(object obj)
        {
            var fields = FieldsOf(obj.GetType());
            var values = new object[fields.Length];
            for (int i = 0; i < fields.Length; i++) values[i] = DeepCopy(fields[i].GetValue(obj));
            return values;
        }

        internal static void Restore(object obj, object[] values)
        {
            var fields = FieldsOf(obj.GetType());
            for (int i = 0; i < fields.Length; i++) fields[i].SetValue(obj, values[i]);
        }

        /// <summary>Rewrites every ObjectId held in the object's state (lists and nested objects
        /// included) through the given function.</summary>
        internal static void TranslateIds(object obj, Func<ObjectId, ObjectId> translate)
        {
            foreach (var f in FieldsOf(obj.GetType()))
            {
                object v = f.GetValue(obj);
                object nv = TranslateValue(v, translate, out bool changed);
                if (changed) f.SetValue(obj, nv);
            }
        }

        private static object TranslateValue(object v, Func<ObjectId, ObjectId> translate, out bool changed)
        {
            changed = false;
            if (v == null) return null;
            if (v is ObjectId id)
            {
                var n = translate(id);
                changed = n != id;
                return n;
            }
            if (v is TypedValue tv)
            {
                if (tv.Value is ObjectId tid)
                {
                    var n = translate(tid);
                    changed = n != tid;
                    return new TypedValue(tv.TypeCode, n);
                }
                return v;
            }
            var t = v.GetType();
            if (IsAtomic(t) || v is Runtime.RXClass || v is Delegate) return v;
            if (v is DBObject dbo && dbo._slot != null) return v;
            if (v is IList list && (t.IsArray || (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))))
            {
                for (int i = 0; i < list.Count; i++)
                {
                    var n = TranslateValue(list[i], translate, out bool c);
                    if (c) list[i] = n;
                }
                return v;
            }
            if (t.IsValueType)
            {
                if (IsPure(t)) return v;
                object box = v;
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                {
                    var n = TranslateValue(f.GetValue(box), translate, out bool c);
                    if (c) { f.SetValue(box, n); changed = true; }
                }
                return box;
            }
            TranslateIds(v, translate);
            return v;
        }
    }
}
