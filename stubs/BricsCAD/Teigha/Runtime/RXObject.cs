// Stand-in for the BricsCAD .NET API (Teigha.Runtime): plain in-memory replacement, BricsCAD can't be had here.
using System;
using System.Collections.Generic;

namespace Teigha.Runtime
{
    public partial class RXObject : DisposableWrapper
    {
        protected RXObject() { }

        protected RXObject(IntPtr unmanagedObject, bool autoDelete) : base(unmanagedObject, autoDelete) { }

        /// <summary>The class descriptor of a type: one instance per type.</summary>
        public static RXClass GetClass(Type type) => RXClass.For(type);

        /// <summary>A deep copy made from the object's instance fields (a database object's copy
        /// is not in any database).</summary>
        public virtual object Clone() => Teigha.DatabaseServices.FieldCopier.DeepCopyObject(this);
    }

    public sealed partial class RXClass : RXObject
    {
        private static readonly Dictionary<Type, RXClass> Classes = new Dictionary<Type, RXClass>();
        private static readonly Dictionary<string, string> DxfNames = new Dictionary<string, string>
        {
            { "Polyline", "LWPOLYLINE" }, { "BlockReference", "INSERT" }, { "DBText", "TEXT" },
            { "MText", "MTEXT" }, { "MLeader", "MULTILEADER" }, { "DBPoint", "POINT" },
            { "Table", "ACAD_TABLE" }, { "AttributeReference", "ATTRIB" }, { "AttributeDefinition", "ATTDEF" },
            { "Polyline2d", "POLYLINE" }, { "Polyline3d", "POLYLINE" }, { "DBDictionary", "DICTIONARY" },
            { "Xrecord", "XRECORD" }, { "Group", "GROUP" }, { "DrawOrderTable", "SORTENTSTABLE" },
        };

        [NonSerialized] private readonly Type _type;

        private RXClass(Type type) { _type = type; }

        internal static RXClass For(Type type)
        {
            if (type == null) throw new Exception(ErrorStatus.NullObjectPointer);
            lock (Classes)
            {
                if (!Classes.TryGetValue(type, out RXClass c))
                {
                    c = new RXClass(type);
                    Classes[type] = c;
                }
                return c;
            }
        }

        internal Type ManagedType => _type;

        public string Name => _type.Name;

        /// <summary>The DXF entity name (LWPOLYLINE, INSERT, ...), used by selection filters on code 0.</summary>
        public string DxfName => DxfNames.TryGetValue(_type.Name, out string n) ? n : _type.Name.ToUpperInvariant();

        public RXClass MyParent => _type.BaseType == null ? null : For(_type.BaseType);

        public bool IsDerivedFrom(RXClass other) => other != null && other._type.IsAssignableFrom(_type);

        public override string ToString() => _type.Name;
    }
}
