// Stand-in for the BricsCAD .NET API (Teigha.DatabaseServices): plain in-memory replacement, BricsCAD can't be had here.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Teigha.Colors;
using Teigha.Geometry;
using Teigha.Runtime;

namespace Teigha.DatabaseServices
{
    /// <summary>A table of named records (layers, blocks, text styles, ...). Names compare
    /// case-insensitively; erased records are skipped.</summary>
    public abstract partial class SymbolTable : DBObject, IEnumerable
    {
        private List<ObjectId> records = new List<ObjectId>();

        protected SymbolTable() { }

        internal List<ObjectId> RecordsRaw => records;

        internal ObjectId FindRecord(string name)
        {
            if (name == null) return ObjectId.Null;
            foreach (var id in records)
            {
                var rec = id.Target as SymbolTableRecord;
                if (rec != null && !rec.IsErased && string.Equals(rec.Name, name, StringComparison.OrdinalIgnoreCase)) return id;
            }
            return ObjectId.Null;
        }

        public bool Has(string key) => !FindRecord(key).IsNull;

        public ObjectId this[string key]
        {
            get
            {
                var id = FindRecord(key);
                if (id.IsNull) throw new Runtime.Exception(ErrorStatus.KeyNotFound);
                return id;
            }
        }

        /// <summary>Adds a new record; its name must be valid and unused.</summary>
        public ObjectId Add(SymbolTableRecord value)
        {
            if (value == null) throw new Runtime.Exception(ErrorStatus.NullObjectPointer);
            AssertWriteEnabled();
            var db = Database;
            if (db == null) throw new Runtime.Exception(ErrorStatus.NotInDatabase);
            if (!IsRecordType(value)) throw new Runtime.Exception(ErrorStatus.WrongObjectType);
            if (string.IsNullOrEmpty(value.Name)) throw new Runtime.Exception(ErrorStatus.InvalidSymbolTableName);
            if (Has(value.Name)) throw new Runtime.Exception(ErrorStatus.DuplicateRecordName);
            var id = db.AddObject(value, ObjectId);
            records.Add(id);
            return id;
        }

        internal abstract bool IsRecordType(SymbolTableRecord rec);

        /// <summary>The ids of the (non-erased) records, in the order they were added.</summary>
        public IEnumerator<ObjectId> GetEnumerator() => records.Where(id => id.IsValid && !id.IsErased).ToList().GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        internal override void AfterLoad() => records.RemoveAll(id => !id.IsValid);
    }

    public abstract partial class SymbolTableRecord : DBObject
    {
        private string name = "";

        protected SymbolTableRecord() { }

        public string Name
        {
            get => name;
            set
            {
                AssertWriteEnabled();
                if (value == null) throw new Runtime.Exception(ErrorStatus.InvalidInput);
                if (Database != null && OwnerId.Target is SymbolTable t)
                {
                    var other = t.FindRecord(value);
                    if (!other.IsNull && other != ObjectId) throw new Runtime.Exception(ErrorStatus.DuplicateRecordName);
                }
                name = value;
            }
        }

        internal string NameRaw { get => name; set => name = value; }
    }

    // ------------------------------------------------------------------ blocks

    public partial class BlockTable : SymbolTable
    {
        public BlockTable() { }
        internal override bool IsRecordType(SymbolTableRecord rec) => rec is BlockTableRecord;
    }

    /// <summary>A block definition or a layout space; enumerates its entities' ids in order.</summary>
    public partial class BlockTableRecord : SymbolTableRecord, IEnumerable
    {
        public static string ModelSpace => "*Model_Space";
        public static string PaperSpace => "*Paper_Space";

        private List<ObjectId> entities = new List<ObjectId>();
        private Point3d origin;
        private ObjectId drawOrderTable;

        public BlockTableRecord() { }

        internal List<ObjectId> EntitiesRaw => entities;

        public Point3d Origin
        {
            get => origin;
            set { AssertWriteEnabled(); origin = value; }
        }

        /// <summary>
        /// In this stub, IsLayout looks only at the name: any name starting with *Model_Space or
        /// *Paper_Space counts as a layout, *Paper_Space0 included. The real API instead reports
        /// whether the record has a layout object tied to it.
        /// </summary>
        public bool IsLayout =>
            Name.StartsWith(ModelSpace, StringComparison.OrdinalIgnoreCase) ||
            Name.StartsWith(PaperSpace, StringComparison.OrdinalIgnoreCase);

        /// <summary>Adds an entity to the block. An entity that was never given a layer gets the
        /// database's current layer.</summary>
        public ObjectId AppendEntity(Entity entity)
        {
            if (entity == null) throw new Runtime.Exception(ErrorStatus.NullObjectPointer);
            AssertWriteEnabled();
            var db = Database;
            if (db == null) throw new Runtime.Exception(ErrorStatus.NotInDatabase);
            if (entity.Database != null) throw new Runtime.Exception(ErrorStatus.AlreadyInDb);
            bool noLayer = string.IsNullOrEmpty(entity.Layer);
            var id = db.AddObject(entity, ObjectId);
            entities.Add(id);
            if (noLayer)
            {
                var clayer = db.Clayer.Target as LayerTableRecord;
                if (clayer != null) entity.Layer = clayer.Name;
            }
            return id;
        }

        /// <summary>The draw-order table of this block (made on first use).</summary>
        public ObjectId DrawOrderTableId
        {
            get
            {
                var db = Database;
                if (db == null) return ObjectId.Null;
                if (!(drawOrderTable.IsValid && drawOrderTable.Target is DrawOrderTable))
                {
                    var dot = new DrawOrderTable();
                    drawOrderTable = db.AddObject(dot, ObjectId);
                }
                return drawOrderTable;
            }
        }

        /// <summary>The ids of the (non-erased) entities, in the order they were appended.</summary>
        public IEnumerator<ObjectId> GetEnumerator() => entities.Where(id => id.IsValid && !id.IsErased).ToList().GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        internal override void AfterLoad() => entities.RemoveAll(id => !id.IsValid);
    }

    // ------------------------------------------------------------------ layers

    public partial class LayerTable : SymbolTable
    {
        public LayerTable() { }
        internal override bool IsRecordType(SymbolTableRecord rec) => rec is LayerTableRecord;
    }

    public partial class LayerTableRecord : SymbolTableRecord
    {
        private bool isFrozen;
        private bool isOff;
        private bool isLocked;
        private bool isPlottable = true;
        private Color color = Color.FromColorIndex(ColorMethod.ByAci, 7);
        private ObjectId linetypeObjectId;

        public LayerTableRecord() { }

        public bool IsFrozen { get => isFrozen; set { AssertWriteEnabled(); isFrozen = value; } }
        public bool IsOff { get => isOff; set { AssertWriteEnabled(); isOff = value; } }
        public bool IsLocked { get => isLocked; set { AssertWriteEnabled(); isLocked = value; } }
        public bool IsPlottable { get => isPlottable; set { AssertWriteEnabled(); isPlottable = value; } }
        public Color Color { get => color; set { AssertWriteEnabled(); color = value ?? Color.FromColorIndex(ColorMethod.ByAci, 7); } }
    }

    // ------------------------------------------------------------------ text styles

    public partial class TextStyleTable : SymbolTable
    {
        public TextStyleTable() { }
        internal override bool IsRecordType(SymbolTableRecord rec) => rec is TextStyleTableRecord;
    }

    public partial class TextStyleTableRecord : SymbolTableRecord
    {
        public TextStyleTableRecord() { }
    }

    // ------------------------------------------------------------------ linetypes

    public partial class LinetypeTable : SymbolTable
    {
        public LinetypeTable() { }
        internal override bool IsRecordType(SymbolTableRecord rec) => rec is LinetypeTableRecord;
    }

    public partial class LinetypeTableRecord : SymbolTableRecord
    {
        public LinetypeTableRecord() { }
    }

    // ------------------------------------------------------------------ registered applications

    public partial class RegAppTable : SymbolTable
    {
        public RegAppTable() { }
        internal override bool IsRecordType(SymbolTableRecord rec) => rec is RegAppTableRecord;
    }

    public partial class RegAppTableRecord : SymbolTableRecord
    {
        public RegAppTableRecord() { }
    }

    // ------------------------------------------------------------------ views

    /// <summary>A view: what the editor's GetCurrentView/SetCurrentView pass around.</summary>
    public abstract partial class AbstractViewTableRecord : SymbolTableRecord
    {
        private Point2d centerPoint;
        private double height = 1.0;
        private double width = 1.0;
        private Point3d target;
        private Vector3d viewDirection = new Vector3d(0, 0, 1);
        private double viewTwist;

        protected AbstractViewTableRecord() { }

        public Point2d CenterPoint { get => centerPoint; set { AssertWriteEnabled(); centerPoint = value; } }
        public double Height { get => height; set { AssertWriteEnabled(); height = value; } }
        public double Width { get => width; set { AssertWriteEnabled(); width = value; } }
        public Point3d Target { get => target; set { AssertWriteEnabled(); target = value; } }
        public Vector3d ViewDirection { get => viewDirection; set { AssertWriteEnabled(); viewDirection = value; } }
        public double ViewTwist { get => viewTwist; set { AssertWriteEnabled(); viewTwist = value; } }
    }

    public partial class ViewTableRecord : AbstractViewTableRecord
    {
        public ViewTableRecord() { }
    }

    // ------------------------------------------------------------------ names

    public static partial class SymbolUtilityServices
    {
        private static readonly char[] Forbidden = { '<', '>', '/', '\\', '"', ':', ';', '?', '*', ',', '=', '`' };

        /// <summary>Throws InvalidInput when the name can't be a symbol name: empty, longer than
        /// 255, starting or ending with a space, or holding one of &lt;&gt;/\":;?*,=` (and | unless
        /// allowed).</summary>
        public static void ValidateSymbolName(string name, bool allowVerticalBar)
        {
            if (string.IsNullOrEmpty(name) || name.Length > 255 || name.Trim().Length != name.Length ||
                name.IndexOfAny(Forbidden) >= 0 || (!allowVerticalBar && name.IndexOf('|') >= 0) ||
                name.Any(c => char.IsControl(c)))
                throw new Runtime.Exception(ErrorStatus.InvalidInput);
        }
    }
}
