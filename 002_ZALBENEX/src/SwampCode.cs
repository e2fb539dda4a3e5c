using System;
using System.Linq;
using System.Windows.Forms;
using System.ComponentModel;

using Bricscad.ApplicationServices;
using Bricscad.DatabaseServices;
using Bricscad.EditorInput;
using Bricscad.Windows;
using Teigha.Runtime;
using Bricscad.Runtime;
using Teigha.DatabaseServices;
using Teigha.LayerManager;
using Teigha.Geometry;
using Teigha.GraphicsInterface;
using Teigha.Colors;

using ZALBENEX.Irrigation;
using Utility = Bricscad.ApplicationServices.Utility;


namespace ZALBENEX
{
    /// <summary>
    /// Development commands that build a multileader and reorder drawing objects in the active
    /// document.
    /// </summary>
    public class SwampCode
    {

        [CommandMethod("TestMleader")]
        public void MleaderTest()
        {
            Bricscad.ApplicationServices.Document m = Bricscad.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
            Teigha.DatabaseServices.Database db = m.Database;
            Bricscad.EditorInput.Editor ed = m.Editor;
            Transaction tr;

            // this can be a surface point in a 3d view
            Point3d CursorPoint = new Point3d(40,40,0);
            Point3d LabelLocation = new Teigha.Geometry.Point3d(50,20,0);


            string Contents = "BRX_APP";

            using(tr = m.TransactionManager.StartTransaction())
            {
                MLeader leader = new MLeader();                
                leader.SetDatabaseDefaults();
                // set the line to ByLayer to make this proper leader
                leader.Linetype = "ByLayer";
                leader.TextAlignmentType = TextAlignmentType.CenterAlignment;
                // Returns ObjectId.Null when no style named "TEST" exists, so the leader keeps
                // its default style in that case.
                ObjectId styleId = SwampCode.GetMLeaderStyleID("TEST");
                if (!styleId.IsNull)
                    leader.MLeaderStyle = styleId;
                leader.ContentType = ContentType.MTextContent;
                // add a new leader line, this returns a leader index
                int leaderIndex = leader.AddLeader();
                // add a new leader, passing the leader index we just created
                int leaderLineIndex = leader.AddLeaderLine(leaderIndex);

                // The first vertex sits at the picked point and the last vertex at the label, so
                // the arrow points at CursorPoint.
                leader.AddFirstVertex(leaderLineIndex, CursorPoint);

                // set the location of the end of the arrow of the first leader
                leader.SetLastVertex(leaderLineIndex, LabelLocation);

                MText newText = new MText();
                newText.SetDatabaseDefaults();
                newText.Contents = Contents;
                // as its a leader, we want it to attach as a middle center
                newText.Attachment = AttachmentPoint.MiddleCenter;
                newText.TextHeight = 2.0;

                // we can now attach the mtext to our leader
                leader.MText = newText;
                // add the created leader to the database
                var btr = (BlockTableRecord)tr.GetObject(Active.Database.CurrentSpaceId, OpenMode.ForWrite);
                btr.AppendEntity(leader);
                tr.AddNewlyCreatedDBObject(leader, true);

                // Nothing reaches the drawing until this commit; leaving the using block without
                // it discards the leader.
                tr.Commit();
            }
        }


        /// <summary>
        /// Looks up a multileader style by name and returns its id, or ObjectId.Null when the name
        /// is absent.
        /// </summary>
        public static ObjectId GetMLeaderStyleID(string styleName)
        {
            // assume failure
            ObjectId newStyleId = ObjectId.Null;
            using (Transaction tr = Bricscad.ApplicationServices.Application.DocumentManager.MdiActiveDocument.TransactionManager.StartTransaction())
            {
                DBDictionary mlStyles = (DBDictionary)tr.GetObject(Active.Database.MLeaderStyleDictionaryId, OpenMode.ForRead);
                if (mlStyles.Contains(styleName))
                {
                    newStyleId = mlStyles.GetAt(styleName);
                    // Opening for write only confirms the entry is an MLeaderStyle; the result is
                    // not used and the id is returned either way.
                    bool test = tr.GetObject(newStyleId, OpenMode.ForWrite) as MLeaderStyle != null;
                }
                tr.Commit();
                // Returning inside the using block still disposes the transaction after the
                // commit.
                return newStyleId;
            }
        }

        /// <summary>
        /// Moves one picked entity above a second in the draw order of the first entity's owner
        /// block.
        /// </summary>
        [CommandMethod("MoveAbove")]
        public static void MoveAbove()
        {
            Bricscad.ApplicationServices.Document m = Bricscad.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
            Database Db = m.Database;
            Bricscad.EditorInput.Editor Ed = m.Editor;

            PromptEntityOptions peo = new PromptEntityOptions("\nSelect a entity to move above");
            PromptEntityResult per = Ed.GetEntity(peo);
            if (per.Status != Bricscad.EditorInput.PromptStatus.OK)
                return;

            PromptEntityOptions peo2 = new PromptEntityOptions("\nSelect target entity");
            PromptEntityResult per2 = Ed.GetEntity(peo2);
            if (per2.Status != Bricscad.EditorInput.PromptStatus.OK)
                return;

            // Start a transaction
            using (Transaction trans = Db.TransactionManager.StartTransaction())
            {
                Entity entSdr = trans.GetObject(per.ObjectId, OpenMode.ForRead) as Entity;
                

                // The draw order table belongs to the owning block, so both picks must sit in the
                // same space for the move to apply.
                BlockTableRecord ownBtr = trans.GetObject(entSdr.BlockId, OpenMode.ForRead) as BlockTableRecord;

                DrawOrderTable ownerDraworder = trans.GetObject(ownBtr.DrawOrderTableId, OpenMode.ForWrite) as DrawOrderTable;

             
                // Create an ObjectIdCollection to store the dragged objects
                ObjectIdCollection myObjColl = new ObjectIdCollection();

                // The collection holds only the first pick; the target id is passed on its own as
                // the reference.
                myObjColl.Add(per.ObjectId);

                // Finally, Move Objects To Above
                ownerDraworder.MoveAbove(myObjColl, per2.ObjectId);
                
                trans.Commit();

            }
        }
    }
}
