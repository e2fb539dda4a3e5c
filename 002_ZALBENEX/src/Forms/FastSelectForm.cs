/*
 * Builds a selection filter from a source entity's layer and, for block references, its block
 * name, then lets the user select matching objects. The constructor reads the source entity in a
 * locked transaction, stores its names in mLayerName and mBlockName, and sets up the checkboxes.
 * createFilter reads the checkbox states each time a button is pressed. The All, Some and Polyline
 * buttons hide the form, run an editor selection with that filter, make the result the implied
 * selection and print a count. For block references only, checkbox states are read from and saved
 * to ZALBENEX_Settings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Bricscad.EditorInput;
using Bricscad.Internal;
using Teigha.DatabaseServices;
using System.Windows.Forms;
using ZALBENEX.AutodeskUtility;
using Teigha.Geometry;
using ZALBENEX.AutoCAD_Extensions;

namespace ZALBENEX.Forms
{
    public partial class FastSelectForm : Form
    {
        #region [ Member Variables]

        SelectionFilter mFilter;
        /// <summary>
        /// Set from the source entity's layer; null if the source is not an Entity.
        /// </summary>
        string mLayerName;
        /// <summary>
        /// Only set when the source is a block reference; otherwise it stays null.
        /// </summary>
        string mBlockName;

        #endregion

        #region [ Constructors ]
        public FastSelectForm(ObjectId sourceId)
        {
            InitializeComponent();
            InitControls(sourceId);
        }
        #endregion

        #region [ Methods ]

        public void InitControls(ObjectId sourceId)
        {
            using (LockedTransaction tr = Active.Document.TransactionManager.StartLockedTransaction())
            {
                //Determine source entity.
                Entity ent = tr.GetObject(sourceId, OpenMode.ForRead) as Entity;
                // A non-entity source returns without committing, so both labels keep their
                // designer text.
                if (ent == null) return;
                mLayerName = ent.Layer;

                // if our source entity is a blockreference, get its name for the filter
                BlockReference br = ent as BlockReference;
                if (br != null)
                {
                    mBlockName = br.Name;
                    mLayerName = br.Layer;
                    // Saved checkbox states are restored only for block references, because plain
                    // entities are always filtered by layer.
                    ZALBENEX_Settings.ReadControlSetting(this.chkLayer);
                    ZALBENEX_Settings.ReadControlSetting(this.chkBlockName);
                    this.chkBlockName.Text = string.Format("Blockname: {0}", br.Name);
                    this.chkBlockName.Refresh();
                }
                else
                {
                    // For plain entities, the block name option is hidden and unchecked, and the
                    // layer option is forced on and locked.
                    this.chkBlockName.Checked = false;
                    this.chkBlockName.Visible = false;
                    this.chkLayer.Checked = true;
                    this.chkLayer.Text = string.Format("Layer: {0}", mLayerName);
                    this.chkLayer.Enabled = false;
                }

                tr.Commit();
            }

            // This replaces the text set in either branch, so the label always ends up as "Layer:
            // (name)".
            chkLayer.Text = string.Format("Layer: ({0})", mLayerName);
        }

        SelectionFilter createFilter()
        {
            TypedValueList values = new TypedValueList();

            if (chkLayer.Checked) values.Add(new TypedValue((int)DxfCode.LayerName, mLayerName));
            if (chkBlockName.Checked) values.Add(new TypedValue((int)DxfCode.BlockName, mBlockName));
            // With both boxes checked for layer Walls and block Door, the list becomes <and, layer
            // Walls, block Door, and>. With neither checked, the list is empty.
            if (chkBlockName.Checked && chkLayer.Checked)
            {
                values.Insert(0, new TypedValue((int) DxfCode.Operator, "<and"));
                values.Insert(values.Count, new TypedValue((int)DxfCode.Operator, "and>"));
            }
            
            return new SelectionFilter(values);
        }

        #endregion

        private void btnSome_Click(object sender, EventArgs e)
        {
            // A visible block name checkbox means the source was a block reference, so settings
            // are saved in exactly the case where they are read.
            if (chkBlockName.Visible)
            {
                ZALBENEX_Settings.SaveControlSetting(chkBlockName);
                ZALBENEX_Settings.SaveControlSetting(chkLayer);
            }

            // The form is hidden rather than closed, so the drawing can be used during the prompt.
            this.Hide();

            PromptSelectionOptions selectOptions = new PromptSelectionOptions
            {
                MessageForAdding = "Select Objects to Filter"
            };

            // The filter is applied to what the user picks, so only matching objects come back.
            PromptSelectionResult sel = Active.Editor.GetSelection(selectOptions, this.createFilter());
            // Any status other than OK, including a cancel, reports that no objects were found.
            if (sel.Status == PromptStatus.OK)
            {
                Active.Editor.SetImpliedSelection(sel.Value.GetObjectIds());
                Active.WriteMessage($"\n{sel.Value.Count} objects filtered for selection.");
            }
            else
            {
                Active.WriteMessage($"\nNo objects filtered for selection.");
            }
        }

        private void btnAll_Click(object sender, EventArgs e)
        {
            if (chkBlockName.Visible)
            {
                ZALBENEX_Settings.SaveControlSetting(chkBlockName);
                ZALBENEX_Settings.SaveControlSetting(chkLayer);
            }

            this.Hide();
            // SelectAll applies the filter to the whole drawing without prompting the user.
            PromptSelectionResult sel = Active.Editor.SelectAll(createFilter());
            if (sel.Status == PromptStatus.OK)
            {
                Active.Editor.SetImpliedSelection(sel.Value.GetObjectIds());
                Active.WriteMessage($"\n{sel.Value.Count} objects filtered for selection.");
            }
            else
            {
                Active.WriteMessage($"\nNo objects filtered for selection.");
            }
        }

        private void btnPolylineSelect_Click(object sender, EventArgs e)
        {
            this.Hide();
            PromptEntityOptions peo = new PromptEntityOptions("\n Select a closed polyline around what you want to select:");
            peo.SetRejectMessage("\n Needs to be a closed polyine");
            // Only Polyline and classes derived from it are accepted; other picks are refused with
            // the reject message.
            peo.AddAllowedClass(typeof(Polyline), false);

            PromptEntityResult entres = Active.Editor.GetEntity(peo);

            if (entres.Status == PromptStatus.OK)
            {
                using (LockedTransaction tr = Active.Document.TransactionManager.StartLockedTransaction())
                {
                    Polyline pline = tr.GetObject(entres.ObjectId, OpenMode.ForRead, false) as Polyline;
                    // An open polyline is ignored without any message, and the transaction still
                    // commits.
                    if (pline != null && pline.Closed)
                    {
                        Point3dCollection points = new Point3dCollection();

                        // Only vertex points are collected, so any arc segments become straight
                        // edges between vertices.
                        for (int i = 0; i < pline.NumberOfVertices; i++)
                        {
                            Point3d point = pline.GetPoint3dAt(i);
                            points.Add(point);
                        }

                        ObjectIdCollection ids = Active.SelectWithPolyline(points, this.createFilter());
                        // The ids are copied into an array because SetImpliedSelection takes an
                        // ObjectId array.
                        ObjectId[] idArray = new ObjectId[ids.Count];
                        ids.CopyTo(idArray, 0);
                        Active.Editor.SetImpliedSelection(idArray);
                        Active.WriteMessage($"\n {ids.Count} objects found.");
                    }

                    tr.Commit();
                }
            }
        }

        private void btnPaintSelect_Click(object sender, EventArgs e)
        {
            Active.WriteMessage("Not implemented yet.");
            this.Hide();
        }
    }
}
