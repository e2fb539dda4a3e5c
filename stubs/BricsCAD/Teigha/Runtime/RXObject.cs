// Stand-in for the BricsCAD .NET API (Teigha.Runtime): plain in-memory replacement, BricsCAD can't be had here.
using System;
using System.Collections.Generic;

namespace Teigha.Runtime
{
    public partial class RXObject : DisposableWrapper
    {
        protected RXObject() { }

        /// <summary>The class descriptor of a type: one instance per type.</summary>
        public static RXClass GetClass(Type type) => RXClass.For(type);

        /// <summary>A deep copy made from the object's instance fields (a database object's copy
        /// is not in any database).</summary>
        public virtual object Clone() => Teigha.DatabaseServices.FieldCopier.DeepCopyObject(this);
    }

    public sealed partial class RXClass : RXObject
    {
        private static readonly Dictionary<Type, RXClass> Classes = new Dictionary<Type, RXClass>();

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

        public bool IsDerivedFrom(RXClass other) => other != null && other._type.IsAssignableFrom(_type);

        public override string ToString() => _type.Name;
    }
}
