using Bricscad.ApplicationServices;
using System;
using System.IO;
using System.Linq;
using Teigha.DatabaseServices;
using ZALBENEX.AutoCAD_Extensions;

namespace ZALBENEX.AutodeskUtility
{
    /// <summary>
    /// Loads text and mleader styles into the active drawing, copying them from template files in
    /// the data folder when they are not already present.
    /// </summary>
    class Styles
    {
        /// <summary>
        /// Access function to find a text style by name. 
        /// It will get it from the existing style if available
        /// if not it will copy it in from the RD-Template.dwt
        /// file that should be in the App data folder.
        /// This function can be used to load the style in at 
        /// startup if desired.
        /// </summary>
        /// <param name="styleName">The name of the text style</param>
        /// <returns>The ObjectID of the text style with the given name</returns>
        public static ObjectId GetTextStyleID(string styleName)
        {
            ObjectId textStyleID = ObjectId.Null;

            // The current drawing is checked first, so a style already there is returned without
            // reading any template.
            using (Transaction tr = Active.TransactionManager.StartTransaction())
            {
                TextStyleTable ts = (TextStyleTable)tr.GetObject(Active.Database.TextStyleTableId, OpenMode.ForRead);
                if (ts.Has(styleName))
                {
                    SymbolTableRecord rec = tr.GetObject(ts[styleName], OpenMode.ForRead) as SymbolTableRecord;

                    textStyleID = rec.ObjectId;
                    tr.Commit();
                    return textStyleID;
                }
                tr.Commit();
            }

            string tempDwgFullName = ZALBENEX_Application.DataPath + @"\RD-Template.dwt";
            

            // The template copy uses Replace, so the ID is looked up again after cloning rather
            // than taken from the clone.
            if (GetTextStyleFromDWG(styleName, tempDwgFullName))
            {
                using (Transaction tr = Active.TransactionManager.StartTransaction())
                {
                    TextStyleTable ts = (TextStyleTable)tr.GetObject(Active.Database.TextStyleTableId, OpenMode.ForRead);
                    if (ts.Has(styleName))
                    {
                        SymbolTableRecord rec = tr.GetObject(ts[styleName], OpenMode.ForRead) as SymbolTableRecord;

                        textStyleID = rec.ObjectId;
                    }
                    tr.Commit();
                    return textStyleID;
                }
            }
            else
            {
                // Returns ObjectId.Null when the style exists neither in the drawing nor in the
                // template.
                Active.WriteMessage("\nError creating text style: " + styleName);
                return textStyleID;
            }
        }

        /// <summary>
        /// Function to set all of the needed display styles at startup
        /// once our styles are in the drawing they will automatically be updated
        /// by AutoCAD in the future.
        /// </summary>
        /// <param name="sender">Nothing</param>
        /// <param name="e">Nothing</param>
        public static void InitStyles(Object sender, DocumentCollectionEventArgs e)
        {
            // Starting up with no open document skips preloading. The styles are loaded on first
            // request instead.
            if (Active.Document == null)
            {
                return;
            }

            // Preload our Text Styles      

            GetTextStyleID("ZALBENEX_Blocks");
            GetTextStyleID("ZALBENEX_PipeSize");

            // Preload our MLeader Styles

            GetMLeaderStyleID("ZALBENEX_PipeSize");
            GetMLeaderStyleID("ZALBENEX_MainlineSize");
        }

        /// <summary>
        /// Private Function that copies a given text style from a given file into 
        /// our drawing. If it does not exist in the drawing return false.
        /// </summary>
        /// <param name="styleName">The name of the text style</param>
        /// <param name="path">The path of the file to look in for the text style</param>
        /// <returns>True if the text style loaded, False if it did not exist in the 
        /// DWG Template or the process otherwise failed</returns>
        private static bool GetTextStyleFromDWG(string styleName, string path)
        {
            using (Database layoutDb = new Database(false, true))
            {
                try
                {
                    // A read failure is only reported. The style table is still read from the
                    // unloaded database below.
                    layoutDb.ReadDwgFile(path, System.IO.FileShare.ReadWrite, allowCPConversion: true, password: "");
                }
                catch (System.Exception)
                {
                    Active.WriteMessage(string.Format("Problem opening {0}", path));
                }
                ObjectIdCollection ids = new ObjectIdCollection();
                using (Transaction tr = layoutDb.TransactionManager.StartTransaction())
                {
                    TextStyleTable tst = (TextStyleTable)tr.GetObject(layoutDb.TextStyleTableId, OpenMode.ForRead);
                    if (tst.Has(styleName))
                    {
                        ids.Add(tst[styleName]);
                    }
                    tr.Commit();
                }
                if (ids.Count > 0)
                {
                    // The document lock is needed because cloning writes to the active database
                    // from outside a command.
                    using (Active.Document.LockDocument())
                    {
                        IdMapping mapping = new IdMapping();
                        // Replace overwrites a same-named style in the target with the template
                        // version.
                        layoutDb.WblockCloneObjects(ids, Active.Database.TextStyleTableId, mapping, DuplicateRecordCloning.Replace, false);
                    }
                    return true;
                }
                else
                    return false;
            }
        }

        /// <summary>
        /// Access function to find an mleader style by name. 
        /// It will get it from the existing style if available
        /// if not it will copy it in from the Custom-Template.dwg
        /// or the RD-Template.dwt file that should be in the App data folder.
        /// This function can be used to load the style in at 
        /// startup if desired.
        /// </summary>
        /// <param name="styleName">The name of the mleader style</param>
        /// <returns>The ObjectID of the mleader style with the given name</returns>
        public static ObjectId GetMLeaderStyleID(string styleName)
        {
            ObjectId mLeaderStyleID = ObjectId.Null;

            using (Active.Document.LockDocument())
            using (Transaction tr = Active.TransactionManager.StartTransaction())
            {
                DBDictionary mLeaderStyleDict = (DBDictionary)tr.GetObject(Active.Database.MLeaderStyleDictionaryId, OpenMode.ForRead);
                if (mLeaderStyleDict.Contains(styleName))
                {
                    // Existing styles are rewritten every time: scale follows the current drawing
                    // scale and text attaches at the bottom line on right leaders.
                    mLeaderStyleID = mLeaderStyleDict.GetAt(styleName);
                    MLeaderStyle style = tr.GetObject(mLeaderStyleID, OpenMode.ForWrite) as MLeaderStyle;
                    if (style != null)
                    {
                        style.Scale = Active.DrawingScale;
                        style.SetTextAttachmentType(TextAttachmentType.AttachmentBottomLine, LeaderDirectionType.RightLeader);
                    }
                    tr.Commit();
                    return mLeaderStyleID;
                }
                // The custom template is tried before the standard one, so a style in the custom
                // file takes precedence.
                string tempDwgFullName = ZALBENEX_Application.DataPath + @"\Custom-Template.dwg";
                mLeaderStyleID = CloneMLeaderStyle(Active.Database, tempDwgFullName, styleName);
                if (mLeaderStyleID == ObjectId.Null)
                {
                    tempDwgFullName = ZALBENEX_Application.DataPath + @"\RD-Template.dwt";
                    mLeaderStyleID = CloneMLeaderStyle(Active.Database, tempDwgFullName, styleName);
                }
                // Newly cloned styles get the drawing scale but keep the template's text
                // attachment.
                if (mLeaderStyleID != ObjectId.Null)
                {
                    MLeaderStyle mldr = tr.GetObject(mLeaderStyleID, OpenMode.ForWrite) as MLeaderStyle;
                    if (mldr != null)
                    {
                        mldr.Scale = Active.DrawingScale;
                    }
                }
                tr.Commit();
                return mLeaderStyleID;
            }
        }

        /// <summary>
        /// Private Function that creates an MLeader style from a given file in 
        /// our drawing. If it does not exist in the drawing then the 
        /// style is added
        /// </summary>
        /// <param name="styleName">The name of the mleader style</param>
        /// <param name="path">The path of the file to look in for the mleader style</param>
        /// <returns>True if the mleader style loaded, False if it did not exist in the 
        /// DWG Template</returns>
        private static bool GetMLeaderStyleFromDWG(string styleName, string path)
        {
            using (Database layoutDb = new Database(false, true))
            {
                layoutDb.ReadDwgFile(path, FileShare.ReadWrite, allowCPConversion: true, password: "");
                ObjectIdCollection ids = new ObjectIdCollection();
                MLeaderStyle mLeaderStyle = new MLeaderStyle();
                using (Transaction tr = layoutDb.TransactionManager.StartTransaction())
                {
                    DBDictionary mleaderStyles = (DBDictionary)tr.GetObject(layoutDb.MLeaderStyleDictionaryId, OpenMode.ForRead);
                    if (mleaderStyles.Contains(styleName))
                    {
                        ids.Add(mleaderStyles.GetAt(styleName));
                    }
                    tr.Commit();
                }
                if (ids.Count > 0)
                {
                    using (LockedTransaction ltr = Active.Document.TransactionManager.StartLockedTransaction())
                    {
                        IdMapping mapping = new IdMapping();
                        layoutDb.WblockCloneObjects(ids, Active.Database.MLeaderStyleDictionaryId, mapping, DuplicateRecordCloning.Replace, false);
                        DBDictionary mleaderStyles = (DBDictionary)ltr.GetObject(Active.Database.MLeaderStyleDictionaryId, OpenMode.ForRead);
                        if (mleaderStyles.Contains(styleName))
                        {
                            ObjectId mLeaderObjId = mleaderStyles.GetAt(styleName);
                            mLeaderStyle.PostMLeaderStyleToDb(Active.Database, styleName);
                            ltr.AddNewlyCreatedDBObject(mLeaderStyle, true);
                        }
                        ltr.Commit();
                    }
                    return true;
                }
                else
                    return false;
            }
        }

        /// <summary>
        /// Clone the MLeader Style with the given name from another drawing
        /// into the target drawing.
        /// </summary>
        /// <param name="targetDb">The database to clone into</param>
        /// <param name="sourceFile">The DWG file to find the style in</param>
        /// <param name="mLeaderStyleName">The name of the MLeader style to find/clone</param>
        /// <returns>The ObjectID of the cloned style, or Null if it was not found</returns>
        private static ObjectId CloneMLeaderStyle(Database targetDb, string sourceFile, string mLeaderStyleName)
        {
            var fi = new FileInfo(sourceFile);
            // A missing template file returns Null rather than throwing, so the caller can fall
            // back to the next template.
            if (!fi.Exists) return ObjectId.Null;

            using (var db = new Database(false, true))
            {
                // The file is opened for read with the read share only. A read failure here throws
                // to the caller.
                db.ReadDwgFile(sourceFile, System.IO.FileShare.Read, false, "");

                using (Transaction tr = db.TransactionManager.StartTransaction())
                {
                    var dict = tr.GetObject(db.MLeaderStyleDictionaryId, OpenMode.ForRead) as DBDictionary;
                    var styleId = ObjectId.Null;

                    // First, try and find the mleader style given as a string
                    if (!dict.Contains(mLeaderStyleName))
                        return ObjectId.Null;

                    styleId = dict.GetAt(mLeaderStyleName);

                    // Clone it and its text style into the current DB

                    var ids = new ObjectIdCollection();
                    ids.Add(styleId);

                    var mapping = new IdMapping();
                    // Replace overwrites a same-named style in the target. Referenced objects such
                    // as the text style are carried along by the wblock clone.
                    db.WblockCloneObjects(ids,
                                           targetDb.MLeaderStyleDictionaryId,
                                           mapping,
                                           DuplicateRecordCloning.Replace,
                                           false);
                    tr.Commit();
                    // The mapping turns the source ID into the ID of the copy inside targetDb,
                    // which is what callers need.
                    styleId = mapping[styleId].Value;
                    return styleId;
                }
            }
        }
    }
}
