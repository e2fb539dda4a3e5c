// Stand-in for the BricsCAD .NET API (Teigha.DatabaseServices): plain in-memory replacement, BricsCAD can't be had here.
using System;
using System.Collections;
using System.Collections.Generic;
using Teigha.Geometry;
using Teigha.Runtime;

namespace Teigha.DatabaseServices
{
    /// <summary>
    /// An insert of a block: the block's entities placed by BlockTransform (block origin → Position, scaled,
    /// rotated about the normal). Attribute references belong to it and are listed in AttributeCollection.
    /// </summary>
    public partial class BlockReference : Entity
    {
        private Point3d position;
        private double rotation;
        private Scale3d scaleFactors = new Scale3d(1.0);
        private Vector3d normal = new Vector3d(0, 0, 1);
        private ObjectId blockTableRecord;
        private List<ObjectId> attributes = new List<ObjectId>();

        public BlockReference() { }

        public BlockReference(Point3d position, ObjectId blockTableRecord)
        {
            this.position = position;
            this.blockTableRecord = blockTableRecord;
        }

        public Point3d Position
        {
            get { return position; }
            set
            {
                AssertWriteEnabled();
                position = value;
            }
        }

        public double Rotation
        {
            get { return rotation; }
            set { AssertWriteEnabled(); rotation = value; }
        }

        public Scale3d ScaleFactors
        {
            get { return scaleFactors; }
            set
            {
                AssertWriteEnabled();
                if (value.X == 0 || value.Y == 0 || value.Z == 0) throw new Teigha.Runtime.Exception(ErrorStatus.InvalidInput);
                scaleFactors = value;
            }
        }

        public Vector3d Normal
        {
            get { return normal; }
            set { AssertWriteEnabled(); normal = value; }
        }

        public ObjectId BlockTableRecord
        {
            get { return blockTableRecord; }
            set { AssertWriteEnabled(); blockTableRecord = value; }
        }

        /// <summary>Name of the block definition (read from the block table record through the database).</summary>
        public virtual string Name { get { return EntDb.NameOf(blockTableRecord) ?? ""; } }

        /// <summary>Block coordinates → world coordinates.</summary>
        public Matrix3d BlockTransform { get { return Transform().ToMatrix(); } }

        /// <summary>The attribute references of this insert.</summary>
        public AttributeCollection AttributeCollection { get { return new AttributeCollection(this); } }

        internal List<ObjectId> AttributeIds { get { return attributes; } }

        /// <summary>Block origin (from the block table record), (0,0,0) if it can't be read.</summary>
        private V3 BlockOrigin()
        {
            if (EntDb.Open(blockTableRecord) is BlockTableRecord btr) return V3.Of(btr.Origin);
            return new V3();
        }

        internal Aff Transform()
        {
            // world = Position + OCS(normal) · Rz(rotation) · Scale · (p − origin)
            V3 n = V3.Of(normal);
            Ocs.Axes(n, out V3 ux, out V3 uy);
            V3 nz = n.Unit;
            double c = Math.Cos(rotation), s = Math.Sin(rotation);
            V3 ax = (ux * c + uy * s) * scaleFactors.X;
            V3 ay = (ux * -s + uy * c) * scaleFactors.Y;
            V3 az = nz * scaleFactors.Z;
            V3 o = BlockOrigin();
            V3 t = V3.Of(position) - (ax * o.X + ay * o.Y + az * o.Z);
            return new Aff { Ex = ax, Ey = ay, Ez = az, T = t };
        }

        /// <summary>The block's entities (opened for read), skipping attribute definitions.</summary>
        internal IEnumerable<Entity> BlockEntities()
        {
            if (!(EntDb.Open(blockTableRecord) is BlockTableRecord btr)) yield break;
            foreach (ObjectId id in btr)
            {
                if (EntDb.Open(id) is Entity e && !e.IsErased && !(e is AttributeDefinition)) yield return e;
            }
        }

        internal override void AddExtents(ref Box box, Aff xf)
        {
            Aff full = xf.Then(Transform());
            bool any = false;
            foreach (var e in BlockEntities())
            {
                Box b = new Box();
                e.AddExtents(ref b, full);
                if (b.Valid) { box.Add(b); any = true; }
            }
            foreach (var id in attributes)
            {
                if (EntDb.Open(id) is AttributeReference ar && !ar.IsErased && !ar.Invisible)
                {
                    Box b = new Box();
                    ar.AddExtents(ref b, xf);
                    if (b.Valid) { box.Add(b); any = true; }
                }
            }
            if (!any) box.Add(xf.Point(V3.Of(position)));
        }

        internal override List<Seg> OutlineSegments()
        {
            var segs = new List<Seg>();
            Aff xf = Transform();
            foreach (var e in BlockEntities())
            {
                var own = e.OutlineSegments();
                if (own == null) continue;
                foreach (var s in own) segs.Add(s.Transformed(xf));
            }
            return segs;
        }

        internal override bool OutlineClosed { get { return true; } }

        internal override void TransformCore(Aff a)
        {
            V3 n = V3.Of(normal);
            double k = a.PlanarScale(n);
            double kz = a.Vector(n).Length;
            position = a.Point(V3.Of(position)).P;
            rotation = Ocs.TransformAngle(a, n, rotation, out V3 nn);
            normal = nn.V;
            double sy = a.Det < 0 ? -k : k;
            scaleFactors = new Scale3d(scaleFactors.X * k, scaleFactors.Y * sy, scaleFactors.Z * kz);
        }

        /// <summary>Transforms the insert; its attribute references go with it.</summary>
        public override void TransformBy(Matrix3d transform)
        {
            base.TransformBy(transform);
            if (Database != null) MoveAttributes(Aff.Of(transform));
        }

        /// <summary>Attribute references follow their insert.</summary>
        private void MoveAttributes(Aff a)
        {
            foreach (var id in attributes)
            {
                AttributeReference ar = null;
                try { ar = id.GetObject(OpenMode.ForWrite) as AttributeReference; }
                catch (Teigha.Runtime.Exception) { }
                if (ar != null && !ar.IsErased) ar.TransformCore(a);
            }
        }
    }

    /// <summary>The attribute references of a block reference, enumerated as ObjectIds.</summary>
    public partial class AttributeCollection : RXObject, IEnumerable
    {
        private readonly BlockReference owner;

        internal AttributeCollection(BlockReference owner) { this.owner = owner; }

        /// <summary>
        /// Makes the attribute reference part of the insert: it is added to the insert's database, owned by
        /// the insert (the insert must already be in a database and open for write).
        /// </summary>
        public ObjectId AppendAttribute(AttributeReference attributeToAdd)
        {
            if (attributeToAdd == null) throw new Teigha.Runtime.Exception(ErrorStatus.InvalidInput);
            var db = owner.Database;
            if (db == null) throw new Teigha.Runtime.Exception(ErrorStatus.NotInDatabase);
            owner.AssertWriteEnabled();
            ObjectId id = attributeToAdd.ObjectId;
            if (id.IsNull) id = db.AddObject(attributeToAdd, owner.ObjectId);
            owner.AttributeIds.Add(id);
            return id;
        }

        public IEnumerator GetEnumerator() { return new List<ObjectId>(owner.AttributeIds).GetEnumerator(); }
    }
}
