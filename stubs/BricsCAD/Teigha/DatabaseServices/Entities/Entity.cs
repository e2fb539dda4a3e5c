// Stand-in for the BricsCAD .NET API (Teigha.DatabaseServices): plain in-memory replacement, BricsCAD can't be had here.
using System;
using System.Collections.Generic;
using Teigha.Colors;
using Teigha.Geometry;

namespace Teigha.DatabaseServices
{
    /// <summary>
    /// Base of everything drawn: layer, colour, linetype, line weight, transparency, visibility, extents and
    /// transforms. The geometry itself lives in the subclasses.
    /// </summary>
    public abstract partial class Entity : DBObject
    {
        private string layer;          // null until set: the database gives it the current layer on append
        private ObjectId layerId;
        private short colorIndex = 256; // 256 = ByLayer, 0 = ByBlock
        private string linetype = "ByLayer";
        private LineWeight lineWeight = LineWeight.ByLayer;
        private Transparency transparency;
        private bool visible = true;

        protected Entity() { }

        /// <summary>Layer name; "" while the entity has never been given one.</summary>
        public string Layer
        {
            get { return layer ?? ""; }
            set
            {
                AssertWriteEnabled();
                if (value == null) throw new Teigha.Runtime.Exception(Teigha.Runtime.ErrorStatus.InvalidInput);
                layer = value;
                layerId = EntDb.LayerIdOf(Database, value);
            }
        }

        public ObjectId LayerId
        {
            get
            {
                if (layerId.IsNull && layer != null) layerId = EntDb.LayerIdOf(Database, layer);
                return layerId;
            }
            set
            {
                AssertWriteEnabled();
                layerId = value;
                string name = EntDb.NameOf(value);
                if (name != null) layer = name;
            }
        }

        /// <summary>ACI colour number: 0 ByBlock, 1-255, 256 ByLayer.</summary>
        public int ColorIndex
        {
            get { return colorIndex; }
            set
            {
                AssertWriteEnabled();
                if (value < 0 || value > 256) throw new Teigha.Runtime.Exception(Teigha.Runtime.ErrorStatus.InvalidInput);
                colorIndex = (short)value;
            }
        }

        public string Linetype
        {
            get { return linetype; }
            set { AssertWriteEnabled(); linetype = value ?? "ByLayer"; }
        }

        public Transparency Transparency
        {
            get { return transparency; }
            set { AssertWriteEnabled(); transparency = value; }
        }

        /// <summary>The block table record that owns the entity.</summary>
        public ObjectId BlockId { get { return OwnerId; } }

        /// <summary>Name of the owning block ("*Model_Space" for model space), "" when not in a block.</summary>
        public string BlockName { get { return EntDb.NameOf(OwnerId) ?? ""; } }

        /// <summary>World-coordinate bounding box.</summary>
        public virtual Extents3d GeometricExtents
        {
            get
            {
                Box box = new Box();
                AddExtents(ref box, Aff.Identity);
                return box.ToExtents();
            }
        }

        /// <summary>Grows box by this entity's geometry under the transform xf (used for nested blocks too).</summary>
        internal virtual void AddExtents(ref Box box, Aff xf) { }

        /// <summary>The curve pieces of the entity's outline, for intersections and picking (none by default).</summary>
        internal virtual List<Seg> OutlineSegments() { return null; }

        /// <summary>Whether the outline is closed (no extension at its ends).</summary>
        internal virtual bool OutlineClosed { get { return true; } }

        public virtual void TransformBy(Matrix3d transform)
        {
            AssertWriteEnabled();
            TransformCore(Aff.Of(transform));
        }

        /// <summary>Applies the transform to the entity's own geometry.</summary>
        internal virtual void TransformCore(Aff a) { }

        /// <summary>Gives the entity the current settings of its database (layer, ByLayer colour and linetype).</summary>
        public void SetDatabaseDefaults()
        {
            AssertWriteEnabled();
            colorIndex = 256;
            linetype = "ByLayer";
            lineWeight = LineWeight.ByLayer;
            visible = true;
            // A new entity takes the working database's settings.
            var db = Database ?? Bricscad.Host.HostSession.ActiveDatabase;
            if (db != null)
            {
                string clayer = EntDb.NameOf(db.Clayer);
                if (clayer != null) { layer = clayer; layerId = db.Clayer; }
                if (this is MLeader leader) leader.MLeaderStyle = db.MLeaderstyle;
            }
        }

        /// <summary>The plane of a planar entity (the XY plane unless the entity says otherwise).</summary>
        public virtual Plane GetPlane()
        {
            return new Plane(new Point3d(0, 0, 0), new Vector3d(0, 0, 1));
        }

        /// <summary>
        /// Points where this entity meets another. Curves, regions and block references take part with
        /// their real outline; the extension options apply to open curves.
        /// </summary>
        public void IntersectWith(Entity entityPointer, Intersect intersectType, Point3dCollection points, IntPtr thisGraphicSystemMarker, IntPtr otherGraphicSystemMarker)
        {
            if (entityPointer == null || points == null) throw new Teigha.Runtime.Exception(Teigha.Runtime.ErrorStatus.InvalidInput);
            var a = OutlineSegments();
            var b = entityPointer.OutlineSegments();
            if (a == null || b == null || a.Count == 0 || b.Count == 0) return;
            bool extA = intersectType == Intersect.ExtendThis || intersectType == Intersect.ExtendBoth;
            bool extB = intersectType == Intersect.ExtendArgument || intersectType == Intersect.ExtendBoth;
            foreach (var p in SegIntersect.Intersect(a, OutlineClosed, extA, b, entityPointer.OutlineClosed, extB))
                points.Add(p.P);
        }
    }

    /// <summary>Reads other database objects by id on behalf of the entities (read-only access).</summary>
    internal static class EntDb
    {
        internal static DBObject Open(ObjectId id)
        {
            if (id.IsNull) return null;
            // The live object, read without opening it (callers only read from it).
            return id.Target;
        }

        internal static string NameOf(ObjectId id)
        {
            return (Open(id) as SymbolTableRecord)?.Name;
        }

        internal static ObjectId LayerIdOf(Database db, string name)
        {
            if (db == null || string.IsNullOrEmpty(name)) return ObjectId.Null;
            try
            {
                if (Open(db.LayerTableId) is LayerTable lt && lt.Has(name)) return lt[name];
            }
            catch (System.Exception) { }
            return ObjectId.Null;
        }
    }
}
