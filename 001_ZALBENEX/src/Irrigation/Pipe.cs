/*
 * Wraps a drawn irrigation pipe curve. The constructors read its end points, its curve length and
 * an integer pipe-definition index stored in XData, and the definition-backed properties then
 * expose class, size, diameters and roughness. Size labels are multileaders whose handle is kept
 * in the pipe's XData. ShowLabel first tries UpdateLabel to rewrite an existing label's text, and
 * calls AddLabel only when no label resolves; ClearLabel erases it. WritePipeSizeData, ColorBySize
 * and MergeWith push the definition back onto the drawing entity, its colour and a joined
 * polyline.
 */
using System;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using ZALBENEX.AutoCAD_Extensions;
using ZALBENEX.AutodeskUtility;
using ZALBENEX.Factories;

namespace ZALBENEX.Irrigation
{
    public class Pipe
    {
        /// <summary>
        /// Set only by the constructors and only when the entity is a Curve; otherwise it stays at
        /// the origin.
        /// </summary>
        public readonly Point3d _startPoint;

        public readonly Point3d _endPoint;
        /// <summary>
        /// Curve length from start to end parameter; AddLabel also recomputes it when it places a
        /// label at the midpoint.
        /// </summary>
        private double _length;

        public ObjectId ObjID { get; set; }
        public PipeDefinition PipeDefinition { get; set; }

        /// <summary>
        /// ID and the other definition-backed properties dereference PipeDefinition, so they need
        /// it set by a constructor (stored index above zero) or by InheritProperties.
        /// </summary>
        public int ID => PipeDefinition.ID;

        public string PipeClass => PipeDefinition.PipeClass;
        public string NominalSize => PipeDefinition.NominalSize;
        /// <summary>
        /// Two decimals, e.g. a length of 12.3456 displays as 12.35.
        /// </summary>
        public string DisplayLength => _length.ToString("F2");
        public double InnerDiameter => PipeDefinition.InnerDiameter;
        public double OuterDiameter => PipeDefinition.OuterDiameter;
        public double Length => _length;
        public double Roughness => PipeDefinition.Roughness;
        public Point3d StartPoint => _startPoint;

        public Point3d EndPoint => _endPoint;

        /// <summary>
        /// Cached handle string of the label multileader, filled by ReadLabelHandle or AddLabel and
        /// written by WriteLabelHandle.
        /// </summary>
        private string labelHandle { get; set; }

        /// <summary>
        /// Opens its own locked transaction and commits it; use the overload below when a
        /// transaction is already open.
        /// </summary>
        public Pipe(ObjectId id)
        {
            using (var tr = Active.Document.TransactionManager.StartLockedTransaction())
            {
                ObjID = id;
                // The third argument opens erased objects too. A non-curve entity leaves both
                // points at the origin and the length at zero.
                if (tr.GetObject(id, OpenMode.ForRead, true) is Curve polyline)
                {
                    _startPoint = polyline.StartPoint;
                    _endPoint = polyline.EndPoint;
                    var start = polyline.StartParam;
                    var end = polyline.EndParam;
                    // Length is the difference of distances at the end and start parameters, e.g.
                    // distances 0 and 25.5 give 25.5.
                    _length = polyline.GetDistanceAtParameter(end) - polyline.GetDistanceAtParameter(start);
                }

                var i = XData.ReadInt(ObjID, ZALBENEX_AppName.PIPE, tr);

                // An index of 0 or below leaves PipeDefinition null; otherwise the index selects
                // the entry from ProjectPipes.
                if (i > 0) PipeDefinition = PipeFactory.ProjectPipes()[i];

                tr.Commit();
            }
        }

        /// <summary>
        /// Same reads through the caller's transaction, which this constructor neither commits nor
        /// disposes.
        /// </summary>
        public Pipe(ObjectId id, Transaction tr)
        {
            ObjID = id;
            if (tr.GetObject(id, OpenMode.ForRead, true) is Curve polyline)
            {
                _startPoint = polyline.StartPoint;
                _endPoint = polyline.EndPoint;
                var start = polyline.StartParam;
                var end = polyline.EndParam;
                _length = polyline.GetDistanceAtParameter(end) - polyline.GetDistanceAtParameter(start);
            }

            var i = XData.ReadInt(ObjID, ZALBENEX_AppName.PIPE, tr);

            if (i > 0) PipeDefinition = PipeFactory.ProjectPipes()[i];
        }
        /// <summary>
        /// Stores the label's handle under the LABEL_HANDLE app so UpdateLabel and ClearLabel can
        /// find the leader later.
        /// </summary>
        private void WriteLabelHandle()
        {
            var rb = new ResultBuffer(
                new TypedValue(XData.CODE_APPNAME, ZALBENEX_AppName.LABEL_HANDLE),
                new TypedValue(XData.CODE_STRING, labelHandle));

            XData.WriteXData(ObjID, rb);
        }
        /// <summary>
        ///     Write Pipe size to XDATA
        /// </summary>
        public void WritePipeSizeData()
        {
            // The size index is first written under the generic PIPE app.
            var rb = new ResultBuffer(
                new TypedValue(XData.CODE_APPNAME, ZALBENEX_AppName.PIPE),
                new TypedValue(XData.CODE_INT, ID));
            XData.WriteXData(ObjID, rb);

            // Then the first category tag found, checked in this order, is rewritten with the same
            // index. The code treats a value above -1 as the tag being present, so an entity
            // carrying several tags only has the first one updated. When no tag is found, rb still
            // holds the PIPE buffer and the final write repeats it.
            if (XData.ReadInt(ObjID, ZALBENEX_AppName.SPRINKLER_LATERAL_PIPE) > -1)
                rb = new ResultBuffer(
                    new TypedValue(XData.CODE_APPNAME, ZALBENEX_AppName.SPRINKLER_LATERAL_PIPE),
                    new TypedValue(XData.CODE_INT, ID));
            else if (XData.ReadInt(ObjID, ZALBENEX_AppName.MAIN_PIPE) > -1)
                rb = new ResultBuffer(
                    new TypedValue(XData.CODE_APPNAME, ZALBENEX_AppName.MAIN_PIPE),
                    new TypedValue(XData.CODE_INT, ID));
            else if (XData.ReadInt(ObjID, ZALBENEX_AppName.SHRUB_LATERAL_PIPE) > -1)
                rb = new ResultBuffer(
                    new TypedValue(XData.CODE_APPNAME, ZALBENEX_AppName.SHRUB_LATERAL_PIPE),
                    new TypedValue(XData.CODE_INT, ID));
            else if (XData.ReadInt(ObjID, ZALBENEX_AppName.TREE_LATERAL_PIPE) > -1)
                rb = new ResultBuffer(
                    new TypedValue(XData.CODE_APPNAME, ZALBENEX_AppName.TREE_LATERAL_PIPE),
                    new TypedValue(XData.CODE_INT, ID));
            else if (XData.ReadInt(ObjID, ZALBENEX_AppName.POLYDRIP_PIPE) > -1)
                rb = new ResultBuffer(
                    new TypedValue(XData.CODE_APPNAME, ZALBENEX_AppName.POLYDRIP_PIPE),
                    new TypedValue(XData.CODE_INT, ID));
            else if (XData.ReadInt(ObjID, ZALBENEX_AppName.SLEEVE_PIPE) > -1)
                rb = new ResultBuffer(
                    new TypedValue(XData.CODE_APPNAME, ZALBENEX_AppName.SLEEVE_PIPE),
                    new TypedValue(XData.CODE_INT, ID));

            XData.WriteXData(ObjID, rb);
        }

        private string ReadLabelHandle()
        {
            // A null id yields the empty string, which UpdateLabel treats as no label.
            if (ObjID == ObjectId.Null) return "";
            labelHandle = XData.ReadString(ObjID, ZALBENEX_AppName.LABEL_HANDLE);

            return labelHandle;
        }

        public ObjectId ShowLabel(Transaction tr, string layerName, string valveHandle = "", Point3dCollection pts = null)
        {
            if (ObjID == ObjectId.Null) return ObjectId.Null;
            // An existing label is preferred: if its stored handle still resolves, only its text
            // is rewritten and no new leader is made.
            var updatedLabel = UpdateLabel();
            if (updatedLabel != ObjectId.Null) return updatedLabel;
            // The layer must exist before the leader is placed on it; if MakeLayer fails, the
            // method returns a null id.
            if (!Utililty.MakeLayer(layerName))
                return ObjectId.Null;


            return AddLabel(tr, layerName, valveHandle, pts);
        }
        public ObjectId AddLabel(Transaction tr, string layerName, string valveHandle = "", Point3dCollection pts = null)
        {
            Point3d p0, p1;
            // Returns a null id when the pipe isn't an Entity. Without explicit points, the leader
            // runs from the curve's midpoint outward.
            if (!(tr.GetObject(ObjID, OpenMode.ForRead) is Entity pipe)) return ObjectId.Null;
            if (pts == null)
            {
                if (ObjID == ObjectId.Null) return ObjectId.Null;

                var line = pipe as Curve;

                var start = line.StartParam;
                var end = line.EndParam;


                _length = line.GetDistanceAtParameter(end) - line.GetDistanceAtParameter(start);
                var splitLength = _length / 2;

                p0 = line.GetPointAtDist(splitLength);
                // The chord direction is the fallback; it is replaced by the tangent at the
                // midpoint when GetFirstDerivative succeeds, and any exception from that call is
                // swallowed.
                var dir = new Vector3d(line.StartPoint.X - line.EndPoint.X, line.StartPoint.Y - line.EndPoint.Y,
                    line.StartPoint.Z - line.EndPoint.Z);
                try
                {
                    dir = line.GetFirstDerivative(p0);
                }
                catch (Exception)
                {
                }

                // The leader runs perpendicular to the tangent, offset 0.25 times the drawing
                // scale, e.g. scale 20 puts p1 5 units from the midpoint.
                var vtan = dir.GetPerpendicularVector().GetNormal();

                var offset = 0.25 * Active.DrawingScale;
                p1 = p0 + vtan * offset;
            }
            else
            {
                // Caller-supplied points need at least two entries: the leader start, then its
                // end.
                p0 = pts[0];
                p1 = pts[1];
            }


            var insideDiameter = NominalSize + ZALBENEX_Settings.LateralSuffix;
            // The database's current multileader style is swapped for the mainline or lateral
            // style while the leader is built, and restored after the leader is appended.
            var currentStyle = Active.Database.MLeaderstyle;
            double height;

            // A MAIN_PIPE tag at 0 or above picks the mainline style and height. Height scales
            // with the drawing, e.g. a setting of 0.1 at scale 20 gives 2.
            if (XData.ReadInt(ObjID, ZALBENEX_AppName.MAIN_PIPE) >= 0)
            {
                Active.Database.MLeaderstyle = Styles.GetMLeaderStyleID("ZALBENEX_MainlineSize");
                height = ZALBENEX_Settings.MainLabelHeight * Active.DrawingScale;
            }
            else
            {
                Active.Database.MLeaderstyle = Styles.GetMLeaderStyleID("ZALBENEX_PipeSize");
                height = ZALBENEX_Settings.LatLabelHeight * Active.DrawingScale;
            }


            var angle = 0.0;
            // With RotateLabels set, the text is rotated by the negated view twist.
            if (ZALBENEX_Settings.RotateLabels) angle = -Active.ViewTwist();

            var attValue = new MText();
            attValue.SetDatabaseDefaults();

            attValue.Contents = insideDiameter;
            attValue.Rotation = angle;
            attValue.TextHeight = height;
            attValue.TextStyleId = Styles.GetTextStyleID("ZALBENEX_PipeSize");


            var ml = new MLeader();
            ml.SetDatabaseDefaults();
            ml.ContentType = ContentType.MTextContent;

            ml.Layer = layerName;

            int leaderIndex = ml.AddLeader();

            int lineIndex = ml.AddLeaderLine(leaderIndex);
            ml.AddFirstVertex(lineIndex, p0);
            ml.AddLastVertex(lineIndex, p1);

            // The dogleg points left when p1 lies left of p0, otherwise right; the last vertex is
            // set again after the dogleg.
            var direction = new Vector3d(p1.X < p0.X ? -1 : 1, 0, 0);
            ml.SetDogleg(lineIndex, direction);
            ml.SetLastVertex(lineIndex, p1);
            ml.MText = attValue;

            ((BlockTableRecord)tr.GetObject(Active.Database.CurrentSpaceId, OpenMode.ForWrite, false)).AppendEntity(ml);
            tr.AddNewlyCreatedDBObject(ml, true);
            Active.Database.MLeaderstyle = currentStyle;

            // The new leader's handle is saved on the pipe, so later ShowLabel calls update this
            // leader instead of adding another.
            labelHandle = Utililty.GetHandle(ml.ObjectId).ToString();
            WriteLabelHandle();

            // Handles of 2 characters or fewer are ignored. Otherwise the leader gets the valve
            // XData plus a PIPE_LABEL entry with the pipe's handle, linking label, valve and pipe.
            if (valveHandle != null && valveHandle.Length > 2)
            {
                var rb = Utililty.GetCombinedValveIDxData(valveHandle);
                rb.Add(new TypedValue(XData.CODE_APPNAME, ZALBENEX_AppName.PIPE_LABEL));
                rb.Add(new TypedValue(XData.CODE_STRING, pipe.Handle.ToString()));
                XData.RegisterApps(rb);
                XData.WriteXData(ml.ObjectId, rb);
            }
            return ml.ObjectId;
        }

        /// <summary>
        /// Returns the existing leader's id after rewriting its text with the current size and
        /// suffix. It returns a null id when no handle is stored, the handle doesn't resolve, or
        /// any step of the edit throws.
        /// </summary>
        public ObjectId UpdateLabel()
        {
            var newNominalSize = NominalSize + ZALBENEX_Settings.LateralSuffix;
            if (ReadLabelHandle().Length <= 0)
                return ObjectId.Null;

            var objID = Utililty.GetObjectIDFromHandle(labelHandle);

            if (objID == ObjectId.Null)
                return ObjectId.Null;


            try
            {
                using (var tr = Active.Document.TransactionManager.StartLockedTransaction())
                {
                    var ml = tr.GetObject(objID, OpenMode.ForWrite) as MLeader;
                    // The MText is cloned, edited and assigned back; the clone is disposed after
                    // the commit.
                    var attValue = ml.MText.Clone() as MText;
                    attValue.SetContentsRtf(newNominalSize);
                    if (ml != null && attValue != null)
                        ml.MText = attValue;
                    tr.Commit();
                    attValue.Dispose();
                }

                return objID;
            }
            catch (Exception)
            {
            }

            return ObjectId.Null;
        }

        public void ClearLabel()
        {
            // Only handles longer than 2 characters are used. The pipe's LABEL_HANDLE XData is
            // deleted only when the leader was found and erased.
            var handle = XData.ReadString(ObjID, ZALBENEX_AppName.LABEL_HANDLE);

            if (handle.Length > 2)
            {
                var ent = Utililty.GetObjectIDFromHandle(handle);
                if (ent != ObjectId.Null)
                {
                    Utililty.Erase(ent);
                    XData.DeleteXData(ObjID, ZALBENEX_AppName.LABEL_HANDLE);
                }
            }
        }

        public void InheritProperties(PipeDefinition pipeDef)
        {
            PipeDefinition = pipeDef;
        }

        /// <summary>
        /// The colour index comes from the inner diameter and is applied to the entity; the
        /// overload below does the same within the caller's transaction.
        /// </summary>
        public int ColorBySize()
        {
            var c = PipeFactory.ColorBySize(InnerDiameter);
            Utililty.SetColor(ObjID, c);
            return c;
        }
        public int ColorBySize(Transaction tr)
        {
            var c = PipeFactory.ColorBySize(InnerDiameter);
            Utililty.SetColor(ObjID, c, tr);
            return c;
        }

        public bool MergeWith(Pipe mergePipe)
        {
            if (ObjID == ObjectId.Null || mergePipe.ObjID == ObjectId.Null)
                return false;
            // PIPE XData is read before joining so it can be copied onto the combined polyline,
            // which then becomes this pipe's ObjID. StartPoint, EndPoint and Length are not
            // recomputed and still describe the pipe as it was before the join.
            var xData = XData.ReadXData(ObjID, ZALBENEX_AppName.PIPE);
            var combinedPipeID = Utililty.JoinPolylines(ObjID, mergePipe.ObjID);
            if (combinedPipeID == ObjectId.Null)
                return false;
            XData.WriteXData(combinedPipeID, xData);
            ObjID = combinedPipeID;
            return true;
        }
    }
}
