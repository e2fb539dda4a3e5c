/*
 * Two sample commands share this class: one builds a multileader with MText content at fixed
 * points in the current space, and the other moves one picked entity above another in their
 * owner's draw order. The multileader command calls GetMLeaderStyleID, which looks up a style
 * named "TEST" in its own nested transaction. It returns ObjectId.Null when the style is absent,
 * and the leader then keeps its database-default style.
 */
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Runtime;
using Application = Autodesk.AutoCAD.ApplicationServices.Application;

namespace ZALBENEX{
	public class SwampCode {

		[CommandMethod("TestMleader")]
		public void MleaderTest() {
			Document doc = Application.DocumentManager.MdiActiveDocument;
			Database db = doc.Database;
			Autodesk.AutoCAD.EditorInput.Editor ed = doc.Editor;

			var startPoint = new Autodesk.AutoCAD.Geometry.Point3d(40, 40, 0);
			var endPoint = new Autodesk.AutoCAD.Geometry.Point3d(50, 20, 0);
			string contentText = "ACAD_APP";

			using(Transaction t = doc.TransactionManager.StartTransaction()) {
				var ml = new MLeader();
				ml.SetDatabaseDefaults();
				ml.Linetype = "ByLayer";

				ml.TextAlignmentType = TextAlignmentType.CenterAlignment;
				var styleID = GetMLeaderStyleID("TEST");

				//show how to use with Mleader Style
				if (!styleID.IsNull)
					ml.MLeaderStyle = styleID;
				ml.ContentType = ContentType.MTextContent;

				// AddLeader returns the index of a new leader cluster and AddLeaderLine returns a
				// line index within it; the vertex calls below must be given that line index, not
				// the cluster index.
				int lead = ml.AddLeader();
				int leadLine = ml.AddLeaderLine(lead);
				ml.AddFirstVertex(leadLine, startPoint);
				ml.AddLastVertex(leadLine, endPoint);
				ml.SetLastVertex(leadLine, endPoint);

				//create and Mtext object for the leader text...
				MText mt = new MText();
				mt.SetDatabaseDefaults();
				mt.Contents = contentText;
				mt.Attachment = AttachmentPoint.MiddleCenter;
				mt.TextHeight = 2;
				ml.MText = mt;

				//and add it to the model and commit
				((BlockTableRecord) t.GetObject(Active.Database.CurrentSpaceId, OpenMode.ForWrite)).AppendEntity(ml);
				// Registering the appended leader with the transaction lets Commit keep it;
				// leaving the using block without Commit would discard it.
				t.AddNewlyCreatedDBObject(ml, true);
				t.Commit();
			}

		}

		/// <summary>
		/// Runs its own transaction and commits it before returning, so MleaderTest can call it
		/// while its outer transaction is still open; a name missing from the drawing's MLeader
		/// style dictionary gives ObjectId.Null.
		/// </summary>
		public static ObjectId GetMLeaderStyleID(string styleName){

			ObjectId id = ObjectId.Null;
			using(Transaction t = Application.DocumentManager.MdiActiveDocument.TransactionManager.StartTransaction()) {

				//Create a dictionary to call the list of Mleader styles
				var dictionary = (DBDictionary) t.GetObject(Active.Database.MLeaderStyleDictionaryId, OpenMode.ForRead);

				//check to see if style is contained in dictionary and set object id
				if (dictionary.Contains(styleName)) {
					id = dictionary.GetAt(styleName);
					MLeaderStyle textexist = t.GetObject(id, OpenMode.ForWrite) as MLeaderStyle;
				}
				t.Commit();
				return id;
			}

		}

		[CommandMethod("MoveAbove")]
		public static void MoveAbove() {
			//Get the current document and database
			Document acDoc = Application.DocumentManager.MdiActiveDocument;
			Database acCurDb = acDoc.Database;
			Autodesk.AutoCAD.EditorInput.Editor ed = acDoc.Editor;


			var peo=new Autodesk.AutoCAD.EditorInput.PromptEntityOptions("\nSelect a entity to move above");
			var per=ed.GetEntity(peo);
			// Both prompts must succeed before the database is touched; cancelling either one
			// leaves the drawing unchanged.
			if(per.Status!=Autodesk.AutoCAD.EditorInput.PromptStatus.OK)return;
			var peo2=new Autodesk.AutoCAD.EditorInput.PromptEntityOptions("\nSelect target entity");
			var per2=ed.GetEntity(peo2);
			if(per2.Status!=Autodesk.AutoCAD.EditorInput.PromptStatus.OK)return;

			using (Transaction t=acCurDb.TransactionManager.StartTransaction()){
				var ent=t.GetObject(per.ObjectId,OpenMode.ForRead) as Entity;
				// ent.BlockId is the record that owns the first entity, and that record's draw
				// order table is reordered, with the target id passed to the same table.
				var blockref=t.GetObject(ent.BlockId,OpenMode.ForRead) as BlockTableRecord;
				var draworder=t.GetObject(blockref.DrawOrderTableId,OpenMode.ForWrite) as DrawOrderTable;
				var objids=new ObjectIdCollection();
				 objids.Add(per.ObjectId);
				draworder.MoveAbove(objids,per2.ObjectId);
				t.Commit();
			}
		}


	}
}
