/*
 * Gives the plugin's other code short paths to the active BricsCAD drawing: its editor, database
 * and transaction manager, message output, a few system variables, entity selection queries, and
 * storage in the named objects dictionary. Each call reads the current MdiActiveDocument afresh,
 * so results follow whichever drawing is active and nothing is cached between calls. Selection
 * helpers pass filters to the editor and return ObjectIds, or objects opened read-only in a
 * transaction that is committed before they return. Dictionary helpers open the named objects
 * dictionary for write, create or replace a named sub-dictionary, and store Xrecords under string
 * keys.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Bricscad.ApplicationServices;
using Teigha.DatabaseServices;
using Bricscad.EditorInput;
using Teigha.Geometry;
using ZALBENEX.Irrigation;
using ZALBENEX.AutodeskUtility;
using ZALBENEX.AutoCAD_Extensions;

namespace ZALBENEX
{
    public static class Active
    {
        #region Editor Methods

        public static Editor Editor => Document?.Editor;

        /// <summary>
        /// MdiActiveDocument is null when no drawing is open; Editor, Database and
        /// TransactionManager then also yield null through the null-conditional operator.
        /// </summary>
        public static Document Document => Bricscad.ApplicationServices.Application.DocumentManager.MdiActiveDocument; 

        public static Database Database => Document?.Database;

        public static Bricscad.ApplicationServices.TransactionManager TransactionManager => Document?.TransactionManager;

        public static void WriteMessage(string message)
        {
            // With no active document the message is dropped silently rather than throwing on the
            // null Editor.
            if (Document == null) return;

            // A leading newline is added when missing so the text starts on its own command-line
            // row, e.g. "Done" is written as "\nDone" while "\nDone" is left unchanged.
            if (!message.StartsWith("\n"))
            {
                message = "\n"+message;
            }
            Editor.WriteMessage(message);
        }

        public static void WriteMessage(string message, params object[] parameter)
        {
            // Unlike the single-argument overload, there is no document check and no newline
            // prefix; message is a format string filled from parameter.
            Editor.WriteMessage(message, parameter);
        }

        public static void AlertUser(string title, string msg)
        {
            // MessageBox.Show takes the body text first and the caption second, so msg and title
            // are swapped relative to this method's parameter order; the box is modal and blocks
            // until OK is pressed.
            MessageBox.Show(msg, title, MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }
        #endregion

        #region System Variables
        /// <summary>
        /// Returns the internal raindrop common scale for drawings
        /// </summary>
        /// <returns></returns>
        public static double DrawingScale => ZALBENEX_Settings.GetDoubleSetting("DrawingScale", 20);
        /// <summary>
        /// Returns the current polylines width
        /// </summary>
        /// <returns></returns>
        public static double PLINEWID
        {
            // The system variable comes back as an object and is converted to double; setting it
            // writes through the application-level SetSystemVariable.
            get => Convert.ToDouble(Bricscad.ApplicationServices.Application.GetSystemVariable("PLINEWID"));
            set
            {
                // The new width is set inside a transaction from StartLockedTransaction, which is
                // committed afterwards.
                using (var tr = Document.TransactionManager.StartLockedTransaction())
                {
                    Bricscad.ApplicationServices.Application.SetSystemVariable("PLINEWID", value);
                    tr.Commit();
                }
            }
        }
        /// <summary>
        /// Returns the current pickstyle value
        /// </summary>
        /// <returns></returns>
        public static int PICKSTYLE
        {
            // The value is converted through Convert.ToInt16 and then widened to int for the
            // property.
            get => Convert.ToInt16(Bricscad.ApplicationServices.Application.GetSystemVariable("PICKSTYLE"));
            set
            {
                using (var tr = Document.TransactionManager.StartLockedTransaction())
                {
                    Bricscad.ApplicationServices.Application.SetSystemVariable("PICKSTYLE", value);
                    tr.Commit();
                }
            }
        }
        /// <summary>
        /// Returns the internal fuzz currently configured for the pipe data delivery from pair
        /// </summary>
        /// <returns></returns>
        public static double Fuzz()
        {
            // One percent of VIEWSIZE, the height of the current view in drawing units, so the
            // tolerance grows and shrinks with zoom: a view 500 units high gives a fuzz of 5.
            return Convert.ToDouble(Bricscad.ApplicationServices.Application.GetSystemVariable("VIEWSIZE")) * 0.01;
        }
        /// <summary>
        /// Returns the radius used for pipe hops, derived from the drawing scale
        /// </summary>
        /// <returns></returns>
        public static double PipeHopRadius()
        {
            // 0.0625 is one sixteenth of the drawing scale; with the default scale of 20 the
            // radius is 1.25.
            return DrawingScale * 0.0625;
        }
        /// <summary>
        /// Returns the current layer in use
        /// </summary>
        /// <returns></returns>
        public static string GetCurrentLayer()
        {
            // CLAYER holds the name of the current layer, cast directly to string.
            return (string)Bricscad.ApplicationServices.Application.GetSystemVariable("CLAYER");
        }
        #endregion

        #region Selection Methods    
        /// <summary>
        /// Gets all block references in the drawing
        /// </summary>
        /// <returns></returns>
        public static List<BlockReference> GetAllObjectIDsGetAllBlocks(string appName)
        {
            // Returns an empty list when SelectAll finds nothing or fails; otherwise each matching
            // id is opened read-only and kept only if it is a BlockReference.
            var sprinklers = new List<BlockReference>();
            PromptSelectionResult resultin = Editor.SelectAll(ZALBENEX_SelectionFilter.BlockFilter(appName));
            if (resultin.Status == PromptStatus.OK)
            {

                var objIds = new ObjectIdCollection(resultin.Value.GetObjectIds());

                using (var tr = TransactionManager.StartTransaction())
                {
                    foreach (ObjectId o in objIds)
                    {
                        // Ids that are erased, or erased through an owner, are skipped before
                        // opening.
                        if (!o.IsEffectivelyErased && !o.IsErased)
                        {
                            if (tr.GetObject(o, OpenMode.ForRead) is BlockReference s)
                            {
                                sprinklers.Add(s);
                            }
                        }
                    }
                    tr.Commit();
                }
            }
            return sprinklers;
        }
        /// <summary>
        /// Fences into all the various graph pieces we're intersting in from the user selected points
        /// </summary>
        /// <param name="points"></param>
        /// <returns></returns>
        public static ObjectIdCollection FenceSelect(Point3dCollection points, SelectionFilter filter)
        {
            ObjectIdCollection objIds = new ObjectIdCollection();

            // SelectFence picks entities crossed by the open path through the points in their
            // given order.
            PromptSelectionResult res = Editor.SelectFence(points, filter);

            if (res.Status == PromptStatus.OK && res.Value.Count > 0)
            {
                // Ids are copied one at a time, skipping any already in the collection; a failed
                // or empty selection leaves the collection empty.
                for (int i = 0; i < res.Value.Count; i++)
                {
                    ObjectId id = res.Value.GetObjectIds()[i];

                    if (!objIds.Contains(id))
                        objIds.Add(id);
                }
            }
            return objIds;
        }
        /// <summary>
        /// Returns an ZALBENEX app tagged ObjectIDs in the drawing
        /// </summary>
        /// <returns></returns>
        public static ObjectIdCollection GetAllObjectIDs(string appName, bool modelspaceOnly = true)
        {

            ObjectIdCollection objIds = new ObjectIdCollection();

            // DXF group 1001 is the xdata application name, so the filter matches entities
            // carrying xdata registered under appName.
            var filterList = new TypedValueList() { new TypedValue(1001, appName) };

            if (modelspaceOnly)
            {
                // Group 67 with 0 limits matches to model space; leaving it out also admits
                // paper-space entities.
                filterList.Add(new TypedValue(67, 0));
            }
            SelectionFilter filter = new SelectionFilter(filterList);
            PromptSelectionResult res = Editor.SelectAll(filter);

            if (res.Status == PromptStatus.OK)
            {
                // Any status other than OK, including no matches, falls through to the empty
                // collection.
                return new ObjectIdCollection(res.Value.GetObjectIds());
            }
            return objIds;
        }
        /// <summary>
        /// Selects an object in the drawing
        /// </summary>
        /// <returns></returns>
        public static List<ObjectId> UserSelectByAppName(string appName, string msg = "\nSelect Objects:")
        {
            

            List<ObjectId> list = new List<ObjectId>();

            PromptSelectionOptions pso = new PromptSelectionOptions();
            pso.MessageForAdding = msg;

            // Prompts the user interactively, showing msg while adding objects, and only objects
            // passing the app-name filter can be picked; a cancelled or empty pick returns an
            // empty list.
            PromptSelectionResult res = Editor.GetSelection(pso, ZALBENEX_SelectionFilter.AppNameFilter(appName));

            if (res.Status == PromptStatus.OK)
            {
                list = res.Value.GetObjectIds().ToList();
            }
            return list;
        }
        /// <summary>
        /// Returns an ZALBENEX app tagged Entity in the drawing
        /// </summary>
        /// <returns></returns>
        public static ObjectId SelectEntityWithAppName(string appName, string msg = "\nSelect Object:")
        {
            ObjectId id = ObjectId.Null;

            PromptEntityResult res;

            // The prompt repeats while the user picks entities lacking xdata for appName;
            // cancelling or any other non-OK status ends the loop, and ObjectId.Null is returned
            // in that case.
            do
            {
                res = Editor.GetEntity(msg);
                if (res.Status == PromptStatus.OK && XData.HasAppName(res.ObjectId, appName))
                    id = res.ObjectId;
            }
            while (res.Status == PromptStatus.OK && id == ObjectId.Null);

            return id;
        }
        /// <summary>
        /// Selects all connected objects inside the polyline selction
        /// </summary>
        /// <param name="pts"></param>
        /// <returns></returns>
        public static ObjectIdCollection SelectWithPolyline(Point3dCollection pts, SelectionFilter filter)
        {
            ObjectIdCollection ids = new ObjectIdCollection();
            // SelectWindowPolygon takes only entities lying wholly inside the closed polygon
            // formed by pts, not those merely crossing its edge.
            PromptSelectionResult res = Editor.SelectWindowPolygon(pts, filter);

            if (res.Status == PromptStatus.OK)
            {
                ids = new ObjectIdCollection(res.Value.GetObjectIds());
            }
            return ids;
        }
        /// <summary>
        /// Get all the block refereces matching blockName
        /// </summary>
        /// <param name="blockName"></param>
        /// <returns></returns>
        public static ObjectIdCollection GetAllBlocksNamed(string blockName)
        {
            ObjectIdCollection bRefIds = new ObjectIdCollection();

            // An empty block name skips the query and returns an empty collection.
            if (blockName.Length > 0)
            {
                // Group 0 INSERT restricts matches to block references, and group 2 matches them
                // by block name.
                SelectionFilter filter = new SelectionFilter(new TypedValue[]{
                new TypedValue(0, "INSERT"),
                new TypedValue(2,blockName)
            });
                PromptSelectionResult res = Editor.SelectAll(filter);

                if (res.Status == PromptStatus.OK)
                {
                    bRefIds = new ObjectIdCollection(res.Value.GetObjectIds());
                }
            }
            return bRefIds;
        }

        /// <summary>
        /// Get all the pipe polylines in the current database
        /// </summary>
        /// <param name="appName"></param>
        /// <returns></returns>
        public static List<Pipe> GetAllPipePolylines(string appName)
        {
            var pipesInDrawing = new List<Pipe>();
            PromptSelectionResult resultin = Editor.SelectAll(ZALBENEX_SelectionFilter.PipeFilter(appName));

            if (resultin.Status == PromptStatus.OK)
            {
                var objIds = new ObjectIdCollection(resultin.Value.GetObjectIds());

                using (var tr = TransactionManager.StartTransaction())
                {
                    foreach (ObjectId o in objIds)
                    {
                        
                        // Only lightweight Polyline entities become Pipe objects; other entity
                        // types passed by the filter are ignored.
                        if (tr.GetObject(o, OpenMode.ForRead) is Polyline ply)
                        {
                            // Pipe receives the id and the still-open transaction, so whatever it
                            // reads is read before the commit below.
                            var singlePipeLine = new Pipe(o, tr);

                            pipesInDrawing.Add(singlePipeLine);
                        }
                    }
                    tr.Commit();
                }
            }
            return pipesInDrawing;
        }
        #endregion

        #region Named Dictionary Methods
        public static DBDictionary GetNamedDictionary(string dictionaryName)
        {
            // With no document null is returned; otherwise the sub-dictionary is fetched or
            // created, and a new empty one is committed into the drawing on first use.
            if (Document == null) return null;

            using (var tr = Document.TransactionManager.StartLockedTransaction())
            {
                //get the NOD
                var nod = tr.GetObject(Database.NamedObjectsDictionaryId, OpenMode.ForWrite) as DBDictionary;

                if (nod == null)
                {
                    // Leaving the using block without Commit disposes the transaction, so nothing
                    // is written on this path.
                    return null;
                }

                DBDictionary dictEntry;

                //check if the dictionary exists and create it if it doesn't
                if (nod.Contains(dictionaryName))
                {
                    dictEntry = (DBDictionary)tr.GetObject(nod.GetAt(dictionaryName), OpenMode.ForRead);
                }
                else
                {
                    //create the dictionary entry
                    dictEntry = new DBDictionary();
                    nod.SetAt(dictionaryName, dictEntry);
                    tr.AddNewlyCreatedDBObject(dictEntry, true);
                }
                // The caller receives the result of Clone rather than the entry opened in this
                // transaction, since that transaction ends on return.
                dictEntry = (DBDictionary)dictEntry.Clone();
                tr.Commit();
                return dictEntry;
            }
        }
        #region override which takes transaction
        /// <summary>
        /// Same lookup-or-create as the overload above, but inside the caller's transaction:
        /// nothing is committed here, and the entry is returned opened for read, so the caller must
        /// commit for a new dictionary to persist and must upgrade it before editing.
        /// </summary>
        public static DBDictionary GetNamedDictionary(string dictionaryName, Transaction tr)
        {
            if (Document == null) return null;

            DBDictionary dictEntry;

            //get the NOD
            var nod = tr.GetObject(Database.NamedObjectsDictionaryId, OpenMode.ForWrite) as DBDictionary;

            if (nod == null)
            {
                return null;
            }

            //check if the dictionary exists and create it if it doesn't
            if (nod.Contains(dictionaryName))
            {
                dictEntry = (DBDictionary)tr.GetObject(nod.GetAt(dictionaryName), OpenMode.ForRead);
            }
            else
            {
                //create the dictionary entry
                dictEntry = new DBDictionary();
                nod.SetAt(dictionaryName, dictEntry);
                tr.AddNewlyCreatedDBObject(dictEntry, true);
            }
            return dictEntry;
        }
        #endregion
        #region override which sets the DBDictionary value
        /// <summary>
        /// Replaces whatever is stored under dictionaryName with the given dictionary; because it
        /// is registered with AddNewlyCreatedDBObject, the dictionary passed in must not already
        /// belong to a database.
        /// </summary>
        public static void SetNamedDictionary(string dictionaryName, DBDictionary dictionary)
        {
            using (var tr = Document.TransactionManager.StartLockedTransaction())
            {
                //get the NOD
                var nod = tr.GetObject(Database.NamedObjectsDictionaryId, OpenMode.ForWrite) as DBDictionary;

                if (nod == null)
                {
                    return;
                }

                //remove the existing dictionary
                if (nod.Contains(dictionaryName))
                {
                    nod.Remove(dictionaryName);
                }
                // SetAt runs after Remove so the name refers only to the new dictionary once
                // committed.
                nod.SetAt(dictionaryName, dictionary);
                tr.AddNewlyCreatedDBObject(dictionary, true);
                tr.Commit();
            }
        }
        #endregion
        #region override to empty the dictionary
        /// <summary>
        /// Afterwards dictionaryName refers to a new, empty dictionary, and the Xrecords formerly
        /// under that name are no longer reachable through it.
        /// </summary>
        public static void ClearNamedDictionary(string dictionaryName)
        {
            using (var tr = Document.TransactionManager.StartLockedTransaction())
            {
                //get the NOD
                var nod = tr.GetObject(Database.NamedObjectsDictionaryId, OpenMode.ForWrite) as DBDictionary;

                if (nod == null)
                {
                    return;
                }

                //remove the existing dictionary
                if (nod.Contains(dictionaryName))
                {
                    nod.Remove(dictionaryName);
                }

                var dictionary = new DBDictionary();

                nod.SetAt(dictionaryName, dictionary);
                tr.AddNewlyCreatedDBObject(dictionary, true);
                tr.Commit();
            }
        }
        #endregion

        /// <summary>
        /// Inserts or updates one Xrecord under key inside the named dictionary, creating the
        /// dictionary first when it is missing; an existing Xrecord has its Data replaced.
        /// </summary>
        public static void AddXrecordToNamedDictionary(string dictionaryName, string key, ResultBuffer data)
        {

            if (Document == null) return;

            try
            {
                using (var tr = Document.TransactionManager.StartLockedTransaction())
                {
                    //get the NOD
                    DBDictionary nod = tr.GetObject(Database.NamedObjectsDictionaryId, OpenMode.ForWrite) as DBDictionary;

                    if (nod == null)
                    {
                        return;
                    }

                    // A new dictionary is allocated up front but is only added to the drawing when
                    // dictionaryName is absent; otherwise it is replaced by the opened existing
                    // entry.
                    DBDictionary dictEntry = new DBDictionary();

                    //check if the dictionary exists and create it if it doesn't
                    if (nod.Contains(dictionaryName))
                    {
                        // The existing entry is opened for write here because a new Xrecord may be
                        // added to it below.
                        dictEntry = (DBDictionary)tr.GetObject(nod.GetAt(dictionaryName), OpenMode.ForWrite);
                    }
                    else
                    {
                        //create the dictionary entry
                        nod.SetAt(dictionaryName, dictEntry);
                        tr.AddNewlyCreatedDBObject(dictEntry, true);
                    }

                    //check if the entry exists and create it if it doesn't
                    if (dictEntry.Contains(key))
                    {
                        // Edit the xrecord.
                        Xrecord xrec = (Xrecord)tr.GetObject(dictEntry.GetAt(key), OpenMode.ForWrite);
                        xrec.Data = data;
                    }
                    else
                    {
                        //create the dictionary entry
                        Xrecord xrec = new Xrecord
                        {
                            Data = data
                        };
                        dictEntry.SetAt(key, xrec);
                        tr.AddNewlyCreatedDBObject(xrec, true);
                    }

                    tr.Commit();
                }
            }
            catch (Exception err)
            {
                // Exceptions go to HandleError instead of propagating; because Commit was not
                // reached, disposing the transaction discards any partial changes.
                ZALBENEX_Application.HandleError(err);
            }
        }
        #endregion

        #region Utility Methods


        /// <summary>
        /// Returns degrees of rotation from the view
        /// </summary>
        /// <returns></returns>
        public static double ViewTwist()
        {
            // Reads the twist of the current viewport's view record, fetched fresh on each call.
            return Editor.GetCurrentView().ViewTwist;
        }



        public static double UCSRotation()
        {
            // The UCS X axis is expressed in world coordinates, so a UCS rotated 90 degrees about
            // Z gives a vector along world Y and a result of pi/2.
            var x = Editor.CurrentUserCoordinateSystem.CoordinateSystem3d.Xaxis;
            // Angle in radians between the world X axis and the current UCS X axis, measured
            // counterclockwise about the Z axis from 0 to 2 pi.
            return Vector3d.XAxis.GetAngleTo(x, Vector3d.ZAxis);
        }
        #endregion
    }
}
