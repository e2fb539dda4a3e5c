// Stand-in for the BricsCAD .NET API (Teigha.DatabaseServices): plain in-memory replacement, BricsCAD can't be had here.
using System;
using System.Collections.Generic;
using Teigha.Geometry;
using Teigha.Runtime;

namespace Teigha.DatabaseServices
{
    /// <summary>
    /// A hatch: a pattern filling boundary loops. Loops are appended from boundary objects (closed curves or
    /// regions) by id; the hatch keeps the ids (for associativity) and the loops as polygons. Nothing is drawn.
    /// </summary>
    public partial class Hatch : Entity
    {
        internal sealed class HatchLoop
        {
            internal HatchLoopTypes LoopType;
            internal ObjectId Source;
            internal List<Point3d> Points = new List<Point3d>();
        }

        private HatchPatternType patternType = HatchPatternType.PreDefined;
        private string patternName = "";
        private HatchObjectType hatchObjectType = HatchObjectType.NormalHatchObject;
        private bool associative;
        private Vector3d normal = new Vector3d(0, 0, 1);
        private List<HatchLoop> loops = new List<HatchLoop>();
        private bool evaluated;

        public Hatch() { }

        public HatchObjectType HatchObjectType
        {
            get { return hatchObjectType; }
            set { AssertWriteEnabled(); hatchObjectType = value; }
        }

        public bool Associative
        {
            get { return associative; }
            set { AssertWriteEnabled(); associative = value; }
        }

        public void SetHatchPattern(HatchPatternType patType, string patName)
        {
            AssertWriteEnabled();
            if (patName == null) throw new Teigha.Runtime.Exception(ErrorStatus.InvalidInput);
            patternType = patType;
            patternName = patName;
        }

        /// <summary>Adds the boundary loops of the objects (closed curves, regions) with the given ids.</summary>
        public void AppendLoop(HatchLoopTypes loopType, ObjectIdCollection dbObjIds)
        {
            AssertWriteEnabled();
            if (dbObjIds == null) throw new Teigha.Runtime.Exception(ErrorStatus.InvalidInput);
            foreach (ObjectId id in dbObjIds)
            {
                var added = LoopsOf(EntDb.Open(id));
                if (added.Count == 0) throw new Teigha.Runtime.Exception(ErrorStatus.InvalidInput);
                foreach (var pts in added) loops.Add(new HatchLoop { LoopType = loopType, Source = id, Points = pts });
            }
            evaluated = false;
        }

        private static List<List<Point3d>> LoopsOf(DBObject o)
        {
            var r = new List<List<Point3d>>();
            if (o is Region reg) r.AddRange(reg.LoopPoints());
            else if (o is Curve c && c.Segments().Count > 0)
            {
                var pts = new List<Point3d>();
                foreach (var p in RegionMath.Tessellate(c)) pts.Add(p.P);
                if (pts.Count >= 3) r.Add(pts);
            }
            return r;
        }

        /// <summary>Re-reads associative boundaries from their objects and marks the fill as computed.</summary>
        public void EvaluateHatch(bool underEstimateNumLines)
        {
            AssertWriteEnabled();
            if (associative)
            {
                var fresh = new List<HatchLoop>();
                var done = new HashSet<ObjectId>();
                foreach (var l in loops)
                {
                    if (l.Source.IsNull) { fresh.Add(l); continue; }
                    if (!done.Add(l.Source)) continue;
                    var again = LoopsOf(EntDb.Open(l.Source));
                    if (again.Count == 0) { foreach (var same in loops) if (same.Source == l.Source) fresh.Add(same); continue; }
                    foreach (var pts in again) fresh.Add(new HatchLoop { LoopType = l.LoopType, Source = l.Source, Points = pts });
                }
                loops = fresh;
            }
            // The underEstimateNumLines argument is ignored, and only a flag is set here. The
            // library's EvaluateHatch computes the hatch's pattern lines or gradient fill from the
            // loops, but this stub computes no fill at all.
            evaluated = true;
        }

        internal override void AddExtents(ref Box box, Aff xf)
        {
            foreach (var l in loops) foreach (var p in l.Points) box.Add(xf.Point(V3.Of(p)));
        }

        internal override List<Seg> OutlineSegments()
        {
            var segs = new List<Seg>();
            foreach (var l in loops) LineSeg.AddLoop(segs, l.Points.ConvertAll(V3.Of));
            return segs;
        }

        internal override void TransformCore(Aff a)
        {
            foreach (var l in loops)
                for (int i = 0; i < l.Points.Count; i++) l.Points[i] = a.Point(V3.Of(l.Points[i])).P;
            V3 nn = a.Vector(V3.Of(normal)).Unit;
            if (nn.Length > 0) normal = nn.V;
        }
    }
}
