/*
 * Wraps a drawing curve as an irrigation pipe: the constructors read its endpoints and length from
 * the curve, and they resolve its size definition from an integer id stored in the PIPE xdata.
 * Size properties are forwarded from that PipeDefinition, so they need it to be set. Labels are
 * multileaders whose handle is kept in the pipe's LABEL_HANDLE xdata. ShowLabel first tries
 * UpdateLabel to rewrite an existing label's text, and it only creates a new label through
 * AddLabel when none is found. WritePipeSizeData and MergeWith keep the xdata in step after the
 * size or the underlying curve changes.
 */
using System;
using Teigha.DatabaseServices;
using Teigha.Geometry;
using ZALBENEX.AutoCAD_Extensions;
using AutodeskUtility = ZALBENEX.AutodeskUtility;

namespace ZALBENEX.Irrigation
{
    public class Pipe
    {
        /// <summary>
        /// ID and the other forwarded size properties dereference PipeDefinition, which stays null
        /// when the curve carries no positive PIPE id.
        /// </summary>
        public int ID { get { return PipeDefinition.ID; } }
        public string PipeClass{ get { return PipeDefinition.PipeClass; } }
        public string NominalSize { get { return PipeDefinition.NominalSize; } }
        /// <summary>
        /// Formats to two decimals, so a length of 12.3456 shows as "12.35".
        /// </summary>
        public string DisplayLength { get { return this._length.ToString("F2"); } }
        public double InnerDiameter { get { return PipeDefinition.InnerDiameter; } }
        public double OuterDiameter { get { return PipeDefinition.OuterDiameter; } }
        public double Roughness { get { return PipeDefinition.Roughness; } }

        public ObjectId ObjID { get; set; }
        public PipeDefinition PipeDefinition { get; set; }
        /// <summary>
        /// Full curve length. The constructors set it, and AddLabel recomputes it when it places a
        /// label itself. It stays 0 when the object is not a Curve.
        /// </summary>
        private double _length;
        public double Length { get { return _length; } }
        public Point3d StartPoint { get { return _startPoint; } }
        public Point3d EndPoint { get { return _endPoint; } }

        /// <summary>
        /// Cache of the label handle, filled by ReadLabelHandle or AddLabel and written out by
        /// WriteLabelHandle.
        /// </summary>
        private string labelHandle { get; set; }

        public readonly Point3d _startPoint;
        public readonly Point3d _endPoint;

        /// <summary>
        /// Opens its own locked transaction and commits it. Use the overload that takes a
        /// Transaction when the caller already has one open.
        /// </summary>
        public Pipe(ObjectId id)
        {
            using (var tr = Active.Document.TransactionManager.StartLockedTransaction())
            {
                ObjID = id;
                // Opened with openErased true. If the object is not a Curve, the points stay at
                // their defaults and the length stays at 0.
                var ent = tr.GetObject(id, OpenMode.ForRead, true) as Curve;
                if (ent != null)
                {
                    _startPoint = ent.StartPoint;
                    _endPoint = ent.EndPoint;
                    var spa = ent.StartParam;
                    var epa = ent.EndParam;
                    // Distance at the end parameter minus distance at the start parameter, which
                    // is the whole curve length. For a polyline with segments of 3 and 4 this
                    // gives 7.
                    _length = ent.GetDistanceAtParameter(epa) - ent.GetDistanceAtParameter(spa);
                }
                var pipeID = AutodeskUtility.XData.ReadInt(this.ObjID, AutodeskUtility.ZALBENEX_AppName.PIPE, tr);
                // Only positive ids are looked up in the project pipe table. Zero or a negative
                // value leaves PipeDefinition null.
                if (pipeID > 0)
                {
                    this.PipeDefinition = Factories.PipeFactory.ProjectPipes()[pipeID];
                }
                tr.Commit();
            }
        }

        /// <summary>
        /// Does the same reads as the other constructor, but inside the caller's transaction, which
        /// the caller must commit.
        /// </summary>
        public Pipe(ObjectId id, Transaction tr)
        {
            ObjID = id;
            var ent = tr.GetObject(id, OpenMode.ForRead, true) as Curve;
            if (ent != null)
            {
                _startPoint = ent.StartPoint;
                _endPoint = ent.EndPoint;
                var spa = ent.StartParam;
                var epa = ent.EndParam;
                _length = ent.GetDistanceAtParameter(epa) - ent.GetDistanceAtParameter(spa);
            }
            var pipeID = AutodeskUtility.XData.ReadInt(this.ObjID, AutodeskUtility.ZALBENEX_AppName.PIPE, tr);
            if (pipeID > 0)
            {
                this.PipeDefinition = Factories.PipeFactory.ProjectPipes()[pipeID];
            }
        }

        /// <summary>
        /// Stores the cached labelHandle under the LABEL_HANDLE app name, which replaces the pipe's
        /// stored link to its label.
        /// </summary>
        private void WriteLabelHandle()
        {
            var xData = new ResultBuffer(
                new TypedValue(AutodeskUtility.XData.CODE_APPNAME, AutodeskUtility.ZALBENEX_AppName.LABEL_HANDLE),
                new TypedValue(AutodeskUtility.XData.CODE_STRING, labelHandle));

            AutodeskUtility.XData.WriteXData(ObjID, xData);
        }

        /// <summary>
        /// Writes the current definition ID under PIPE, then copies it onto the first pipe-type tag
        /// the curve already carries.
        /// </summary>
        public void WritePipeSizeData()
        {
            var xData = new ResultBuffer(
                new TypedValue(AutodeskUtility.XData.CODE_APPNAME, AutodeskUtility.ZALBENEX_AppName.PIPE),
                new TypedValue(AutodeskUtility.XData.CODE_INT, ID));
            AutodeskUtility.XData.WriteXData(ObjID, xData);

            // Add the ZALBENEX_AppName depending on the pipe type
            if (AutodeskUtility.XData.ReadInt(this.ObjID, AutodeskUtility.ZALBENEX_AppName.SPRINKLER_LATERAL_PIPE) > -1)
            {
                // The branches are tried in order, so a curve tagged as both sprinkler lateral and
                // main only has its sprinkler-lateral value updated.
                xData = new ResultBuffer(
                    new TypedValue(AutodeskUtility.XData.CODE_APPNAME, AutodeskUtility.ZALBENEX_AppName.SPRINKLER_LATERAL_PIPE),
                    new TypedValue(AutodeskUtility.XData.CODE_INT, ID));
            }
            else if (AutodeskUtility.XData.ReadInt(this.ObjID, AutodeskUtility.ZALBENEX_AppName.MAIN_PIPE) > -1)
            {
                xData = new ResultBuffer(
                    new TypedValue(AutodeskUtility.XData.CODE_APPNAME, AutodeskUtility.ZALBENEX_AppName.MAIN_PIPE),
                    new TypedValue(AutodeskUtility.XData.CODE_INT, ID));
            }
            else if (AutodeskUtility.XData.ReadInt(this.ObjID, AutodeskUtility.ZALBENEX_AppName.SHRUB_LATERAL_PIPE) > -1)
            {
                xData = new ResultBuffer(
                    new TypedValue(AutodeskUtility.XData.CODE_APPNAME, AutodeskUtility.ZALBENEX_AppName.SHRUB_LATERAL_PIPE),
                    new TypedValue(AutodeskUtility.XData.CODE_INT, ID));
            }
            else if (AutodeskUtility.XData.ReadInt(this.ObjID, AutodeskUtility.ZALBENEX_AppName.TREE_LATERAL_PIPE) > -1)
            {
                xData = new ResultBuffer(
                    new TypedValue(AutodeskUtility.XData.CODE_APPNAME, AutodeskUtility.ZALBENEX_AppName.TREE_LATERAL_PIPE),
                    new TypedValue(AutodeskUtility.XData.CODE_INT, ID));
            }
            else if (AutodeskUtility.XData.ReadInt(this.ObjID, AutodeskUtility.ZALBENEX_AppName.POLYDRIP_PIPE) > -1)
            {
                xData = new ResultBuffer(
                    new TypedValue(AutodeskUtility.XData.CODE_APPNAME, AutodeskUtility.ZALBENEX_AppName.POLYDRIP_PIPE),
                    new TypedValue(AutodeskUtility.XData.CODE_INT, ID));
            }
            else if (AutodeskUtility.XData.ReadInt(this.ObjID, AutodeskUtility.ZALBENEX_AppName.SLEEVE_PIPE) > -1)
            {
                xData = new ResultBuffer(
                    new TypedValue(AutodeskUtility.XData.CODE_APPNAME, AutodeskUtility.ZALBENEX_AppName.SLEEVE_PIPE),
                    new TypedValue(AutodeskUtility.XData.CODE_INT, ID));
            }
            
            // If none of the type checks finds a value above -1, xData still holds the PIPE
            // buffer, and that record is simply written a second time.
            AutodeskUtility.XData.WriteXData(ObjID, xData);
        }

        /// <summary>
        /// Returns "" for an unset ObjID. Otherwise it stores the value it reads in labelHandle, a
        /// side effect that UpdateLabel depends on.
        /// </summary>
        private string ReadLabelHandle()
        {
            if (this.ObjID == ObjectId.Null)
            {
                return "";
            }
            labelHandle = AutodeskUtility.XData.ReadString(this.ObjID, AutodeskUtility.ZALBENEX_AppName.LABEL_HANDLE);
            return labelHandle;
        }

        /// <summary>
        /// Reuses an existing label when UpdateLabel finds one. Otherwise it makes sure the layer
        /// exists and creates a new multileader, returning ObjectId.Null if the layer cannot be
        /// made.
        /// </summary>
        public ObjectId ShowLabel(Transaction tr, string layerName, string valveHandle="", Point3dCollection pts=null)
        {
            if (ObjID == ObjectId.Null)
            {
                return ObjectId.Null;
            }

            var objID = UpdateLabel();
            if (objID != ObjectId.Null)
            {
                return objID;
            }
            else
            {
                if (!Utililty.MakeLayer(layerName, 7, true)) return ObjectId.Null;
                return AddLabel(tr, layerName, valveHandle, pts);
            }
        }

        public ObjectId AddLabel(Transaction tr, string layerName, string valveHandle="",  Point3dCollection pts = null)
        {
            // The pipe entity is needed for its geometry and for its handle in the valve back-link
            // written further down.
            var ent = tr.GetObject(ObjID, OpenMode.ForRead, false) as Entity;
            if (ent == null)
            {
                return ObjectId.Null;
            }
            Point3d farCorner;
            Point3d labelCorner;

            // With no points given, the leader runs from the curve's midpoint outward along its
            // perpendicular. With points given, pts[0] is the arrow end and pts[1] the label end,
            // so pts must hold at least two points.
            if (pts == null)
            {

                if (this.ObjID == ObjectId.Null)
                {
                    return ObjectId.Null;
                }
                var pl = ent as Curve;

                var spa = pl.StartParam;
                var epa = pl.EndParam;
                _length = pl.GetDistanceAtParameter(epa) - pl.GetDistanceAtParameter(spa);

                // Takes the midpoint by distance, not by parameter, so it sits halfway along the
                // length even when segments differ in size.
                var distFromStart = _length / 2;
                var midPointOnCurve = pl.GetPointAtDist(distFromStart);

                // Fallback direction from the end point to the start point, kept if the derivative
                // call throws.
                var slope = new Vector3d(pl.StartPoint.X - pl.EndPoint.X, pl.StartPoint.Y - pl.EndPoint.Y, pl.StartPoint.Z - pl.EndPoint.Z);
                try
                {
                    slope = pl.GetFirstDerivative(midPointOnCurve);
                }
                catch (System.Exception)
                {
                }

                // Unit perpendicular to the tangent, so the offset below depends only on the
                // drawing scale.
                var perpendicularDir = slope.GetPerpendicularVector().GetNormal();


                // The offset is 0.25 times the drawing scale, which is 5 units at a scale of 20.
                var EditorTextHeight = 0.25 * Active.DrawingScale;

                labelCorner = midPointOnCurve + perpendicularDir * EditorTextHeight;
                farCorner = midPointOnCurve;
            }
            else
            {
                farCorner = pts[0];
                labelCorner = pts[1];
            }

            var labelText = NominalSize + ZALBENEX_Settings.LateralSuffix;
            // Saves the current default multileader style. The new label picks up the style set
            // below through SetDatabaseDefaults, and the saved style is restored once the label is
            // added.
            var styleID = Active.Database.MLeaderstyle;
            double textHeight;
            // Pipes tagged MAIN_PIPE with a value of 0 or above get the mainline style and height.
            // All other pipes get the pipe-size style and the lateral height.
            if (AutodeskUtility.XData.ReadInt(this.ObjID, AutodeskUtility.ZALBENEX_AppName.MAIN_PIPE) >= 0)
            {
                Active.Database.MLeaderstyle = AutodeskUtility.Styles.GetMLeaderStyleID("ZALBENEX_MainlineSize");
                textHeight = ZALBENEX_Settings.MainLabelHeight * Active.DrawingScale;
            }
            else
            {
                Active.Database.MLeaderstyle = AutodeskUtility.Styles.GetMLeaderStyleID("ZALBENEX_PipeSize");
                textHeight = ZALBENEX_Settings.LatLabelHeight * Active.DrawingScale;
            }

            var textRotation = 0.0;
            if (ZALBENEX_Settings.RotateLabels)
            {
                // Counter-rotates by the view twist so the text reads level in a twisted view.
                textRotation = -Active.ViewTwist();
            }
            var mtext = new MText();
            mtext.SetDatabaseDefaults();
            mtext.Contents = labelText;
            mtext.Rotation = textRotation;
            mtext.TextHeight = textHeight;
            mtext.TextStyleId = AutodeskUtility.Styles.GetTextStyleID("ZALBENEX_PipeSize");

            var labelEntity = new MLeader();
            labelEntity.SetDatabaseDefaults();
            labelEntity.ContentType = ContentType.MTextContent;
            labelEntity.Layer = layerName;

            // Builds one leader with one line, running from farCorner to labelCorner.
            var ld = labelEntity.AddLeader();
            var lineIdx = labelEntity.AddLeaderLine(ld);
            labelEntity.AddFirstVertex(lineIdx, farCorner);
            labelEntity.SetLastVertex(lineIdx, labelCorner);

            labelEntity.MText = mtext;
            (tr.GetObject(Active.Database.CurrentSpaceId, OpenMode.ForWrite) as BlockTableRecord).AppendEntity(labelEntity);
            tr.AddNewlyCreatedDBObject(labelEntity, true);

            Active.Database.MLeaderstyle = styleID;

            // The handle is taken only after the label has been appended and added to the
            // transaction, since it has no ObjectId before that.
            this.labelHandle = Utililty.GetHandle(labelEntity.ObjectId).ToString();
            this.WriteLabelHandle();

            // Valve handles of two characters or fewer are ignored. Otherwise the label gets the
            // combined valve xdata plus a PIPE_LABEL entry pointing back to this pipe's handle,
            // and the app names are registered before the write.
            if (valveHandle != null && valveHandle.Length > 2)
            {
                AutodeskUtility.TypedValueList lvValuesTyped = Utililty.GetCombinedValveIDxData(valveHandle);
                lvValuesTyped.Add(new TypedValue(AutodeskUtility.XData.CODE_APPNAME, AutodeskUtility.ZALBENEX_AppName.PIPE_LABEL));
                lvValuesTyped.Add(new TypedValue(AutodeskUtility.XData.CODE_STRING, ent.Handle.ToString()));

                AutodeskUtility.XData.RegisterApps(lvValuesTyped);
                AutodeskUtility.XData.WriteXData(labelEntity.ObjectId, lvValuesTyped);
            }
            return labelEntity.ObjectId;
        }

        /// <summary>
        /// Refreshes an existing label's text to the current nominal size plus suffix. It returns
        /// ObjectId.Null when no handle is stored, when the handle does not resolve, or when any
        /// step throws, and that sends ShowLabel down the create path.
        /// </summary>
        public ObjectId UpdateLabel()
        {
            var sizeText = NominalSize + ZALBENEX_Settings.LateralSuffix;
            var lHandle = ReadLabelHandle();
            if (lHandle.Length <= 0)
            {
                return ObjectId.Null;
            }

            // Uses the labelHandle field that ReadLabelHandle filled on the call above.
            var objID = Utililty.GetObjectIDFromHandle(labelHandle);

            if (objID == ObjectId.Null)
            {
                return ObjectId.Null;
            }

            try
            {
                using (var tr = Active.Document.TransactionManager.StartLockedTransaction())
                {

                    var label = tr.GetObject(objID, OpenMode.ForWrite) as MLeader;
                    // Edits a clone of the label's MText and assigns it back to the leader; the
                    // clone is disposed after the commit.
                    var txt = label.MText.Clone() as MText;
                    txt.SetContentsRtf(sizeText);
                    if (label != null && txt != null)
                    {
                        label.MText = txt;
                    }
                    tr.Commit();
                    txt.Dispose();
                }
                return objID;
            }
            catch (System.Exception)
            {
            }
            return ObjectId.Null;
        }

        /// <summary>
        /// Handles of two characters or fewer are ignored. The LABEL_HANDLE xdata is removed only
        /// when the label object is found and erased.
        /// </summary>
        public void ClearLabel()
        {
            var handle = AutodeskUtility.XData.ReadString(this.ObjID, AutodeskUtility.ZALBENEX_AppName.LABEL_HANDLE);
            if (handle.Length > 2)
            {
                var labelObjId = Utililty.GetObjectIDFromHandle(handle);
                if (labelObjId != ObjectId.Null)
                {
                    Utililty.Erase(labelObjId);
                    AutodeskUtility.XData.DeleteXData(this.ObjID, AutodeskUtility.ZALBENEX_AppName.LABEL_HANDLE);
                }
            }
        }


        /// <summary>
        /// Only replaces the in-memory definition. WritePipeSizeData and UpdateLabel carry the new
        /// size to the xdata and to the label.
        /// </summary>
        public void InheritProperties(PipeDefinition pipeDef)
        {
            this.PipeDefinition = pipeDef;
        }

        /// <summary>
        /// Takes the color from the factory's mapping of inner diameter. The overload that takes a
        /// Transaction applies the color inside the caller's transaction.
        /// </summary>
        public int ColorBySize()
        {
            var prCol = ZALBENEX.Factories.PipeFactory.ColorBySize(InnerDiameter);
            Utililty.SetColor(this.ObjID, prCol);
            return prCol;
        }

        public int ColorBySize(Transaction tr)
        {
            var prCol = ZALBENEX.Factories.PipeFactory.ColorBySize(InnerDiameter);
            Utililty.SetColor(this.ObjID, prCol, tr);
            return prCol;
        }

        /// <summary>
        /// Attempts to merge a Pipe with the current Pipe and saves any Xdata for the current Pipe back to objID merge result.
        /// </summary>
        /// <param name="mergePipe"></param>
        /// <returns>Returns bool: true if succeeded, false otherwise</returns>
        public bool MergeWith(Pipe mergePipe)
        {
            if (this.ObjID == ObjectId.Null || mergePipe.ObjID == ObjectId.Null)
            {
                return false;
            } 

            // Reads the PIPE xdata before the join, because the join result may be a different
            // object, and then writes it onto that result.
            var xData = AutodeskUtility.XData.ReadXData(this.ObjID, AutodeskUtility.ZALBENEX_AppName.PIPE);
            var mergeResult = Utililty.JoinPolylines(this.ObjID, mergePipe.ObjID);
            if (mergeResult == ObjectId.Null)
            {
                return false;
            }

            // If so, write the xData for the merged pipe to the merge result id
            AutodeskUtility.XData.WriteXData(mergeResult, xData);
            // From here on, ObjID points at the joined curve.
            this.ObjID = mergeResult;

            return true;
        }
    }
}
