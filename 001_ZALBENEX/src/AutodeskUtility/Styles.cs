/*
 * Makes sure named text styles and multileader styles exist in the active drawing, copying them
 * from template drawings in ZALBENEX_Application.DataPath when they are missing. For text styles,
 * GetTextStyleID checks the current text style table and otherwise clones the style from
 * RD-Template.dwt through GetTextStyleFromDWG. For multileader styles, GetMLeaderStyleID checks
 * the current dictionary and otherwise clones the style through CloneMLeaderStyle, trying
 * Custom-Template.dwg before RD-Template.dwt. Each clone uses DuplicateRecordCloning.MangleName,
 * so an incoming record whose name is already taken gets a mangled name instead of replacing the
 * existing one. InitStyles has a DocumentCollection event-handler signature and requests two text
 * styles and two multileader styles so that they get copied in.
 */
using System;
using System.IO;
using System.Linq;

using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;

using ZALBENEX.AutoCAD_Extensions;

namespace ZALBENEX.AutodeskUtility
{
    /// <summary>
    /// Creates or merges the application specific styles into the current drawing.
    /// </summary>
    class Styles
    {
        /// <summary>
        /// Returns the id from the active drawing, or ObjectId.Null after an error message when
        /// neither the drawing nor the template has the style.
        /// </summary>
        public static ObjectId GetTextStyleID( string styleName )
        {
            var returnId = ObjectId.Null;

            // try to find style in this drawing
            using ( var trans1 = Active.TransactionManager.StartTransaction() )
            {
                var sTbl = trans1.GetObject( Active.Database.TextStyleTableId, OpenMode.ForRead ) as TextStyleTable;

                if ( sTbl.Has( styleName ) )
                {
                    returnId = trans1.GetObject( sTbl[ styleName ], OpenMode.ForRead )
                        .ObjectId;
                    // Both branches commit, even though this transaction only reads.
                    trans1.Commit();

                    return returnId;
                }

                // didn't find it
                trans1.Commit();
            }

            // try to find style in template
            var path = ZALBENEX_Application.DataPath + "\\RD-Template.dwt";

            // A true result means the style was found in the template and cloned into the active
            // database, so the table is read again in a new transaction to fetch its id.
            if ( GetTextStyleFromDWG( styleName, path ) )
            {
                using ( var trans2 = Active.TransactionManager.StartTransaction() )
                {
                    // get it just to make sure it's there
                    var sTbl2 = trans2.GetObject( Active.Database.TextStyleTableId, OpenMode.ForRead ) as TextStyleTable;

                    // The style was absent before cloning, so no name clash could mangle it, and
                    // it should be found under styleName.
                    if ( sTbl2.Has( styleName ) )
                    {
                        returnId = trans2.GetObject( sTbl2[ styleName ], OpenMode.ForRead )
                            .ObjectId;
                    }

                    trans2.Commit();

                    return returnId;
                }
            }

            Active.WriteMessage( "\nError creating text style: " + styleName );

            return returnId;
        }

        /// <summary>
        /// Returns at once when there is no active document, because every lookup below reads
        /// Active.Database.
        /// </summary>
        public static void InitStyles( object sender, DocumentCollectionEventArgs e )
        {
            if ( Active.Document == null ) return;

            // Get text styles to trigger copying into drawing
            GetTextStyleID( "ZALBENEX_Blocks" );
            GetTextStyleID( "ZALBENEX_PipeSize" );

            // Get Mleader style to trigger copying into drawing from templates
            GetMLeaderStyleID( "ZALBENEX_PipeSize" );
            GetMLeaderStyleID( "ZALBENEX_MainlineSize" );
        }

        /// <summary>
        /// Returns true only when the template holds the style and the clone was attempted.
        /// Database(false, true) creates an empty side database with no default objects and no
        /// document, so the template never opens in the editor.
        /// </summary>
        private static bool GetTextStyleFromDWG( string styleName, string path )
        {
            using ( var extDb = new Database( false, true ) )
            {
                try
                {
                    // A read failure is reported through WriteMessage rather than thrown.
                    extDb.ReadDwgFile( path, FileShare.ReadWrite, true, "" );
                }
                catch ( System.Exception )
                {
                    Active.WriteMessage( $"Problem opening {path}" );
                }

                var stylesToImport = new ObjectIdCollection();

                using ( var trans1 = extDb.TransactionManager.StartTransaction() )
                {
                    var txtTb = trans1.GetObject( extDb.TextStyleTableId, OpenMode.ForRead ) as TextStyleTable;

                    if ( txtTb.Has( styleName ) )
                    {
                        stylesToImport.Add( txtTb[ styleName ] );
                    }

                    trans1.Commit();
                }

                if ( stylesToImport.Count > 0 )
                {
                    // The active document is locked while the clone writes into its text style
                    // table.
                    using ( Active.Document.LockDocument() )
                    {
                        var map = new IdMapping();
                        // Copies the records from the side database into the active drawing's text
                        // style table.
                        extDb.WblockCloneObjects( stylesToImport,
                                                                    Active.Database.TextStyleTableId,
                                                                    map,
                                                                    DuplicateRecordCloning.MangleName,
                                                                    false );
                    }

                    return true;
                }

                return false;
            }
        }

        /// <summary>
        /// Every call that finds the style already in the drawing rewrites its Scale to
        /// Active.DrawingScale and sets middle text attachment for left leaders, which is why the
        /// style is opened for write under a document lock. Returns ObjectId.Null when the style is
        /// in neither the drawing nor either template.
        /// </summary>
        public static ObjectId GetMLeaderStyleID( string styleName )
        {
            var returnId = ObjectId.Null;

            using ( Active.Document.LockDocument() )
            using ( var trans = Active.TransactionManager.StartTransaction() )
            {
                var mleaderStyleDict = trans.GetObject( Active.Database.MLeaderStyleDictionaryId, OpenMode.ForRead ) as DBDictionary;

                if ( mleaderStyleDict.Contains( styleName ) )
                {
                    returnId = mleaderStyleDict.GetAt( styleName );

                    if ( trans.GetObject( returnId, OpenMode.ForWrite ) is MLeaderStyle test )
                    {
                        test.Scale = Active.DrawingScale;
                        test.SetTextAttachmentType( TextAttachmentType.AttachmentMiddle, LeaderDirectionType.LeftLeader );
                    }

                    trans.Commit();

                    return returnId;
                }

                // see if in custom template
                // provides capability for the city to import previously mapped units
                var path = ZALBENEX_Application.DataPath + "\\Custom-Template.dwg";

                // CloneMLeaderStyle returns ObjectId.Null when the file does not exist or does not
                // hold the style, and that result triggers the fallback below.
                returnId = CloneMLeaderStyle( Active.Database, path, styleName );

                // use default template if not found in custom
                if ( returnId == ObjectId.Null )
                {
                    path = ZALBENEX_Application.DataPath + "\\RD-Template.dwt";
                    returnId = CloneMLeaderStyle( Active.Database, path, styleName );
                }

                // because we copy new styles from a template we still must ensure scaling
                if ( returnId != ObjectId.Null && trans.GetObject( returnId, OpenMode.ForWrite ) is MLeaderStyle style )
                {
                    style.Scale = Active.DrawingScale;
                }

                trans.Commit();

                return returnId;
            }
        }

        private static bool GetMLeaderStyleFromDWG( string styleName, string path )
        {
            using ( var extDb = new Database( false, true ) )
            {
                extDb.ReadDwgFile( path, FileShare.ReadWrite, true, "" );
                var stylesToImport = new ObjectIdCollection();
                var hodInfoStyle = new MLeaderStyle();

                using ( var trans1 = extDb.TransactionManager.StartTransaction() )
                {
                    var mLds = trans1.GetObject( extDb.MLeaderStyleDictionaryId, OpenMode.ForRead ) as DBDictionary;

                    if ( mLds.Contains( styleName ) )
                    {
                        stylesToImport.Add( mLds.GetAt( styleName ) );
                    }

                    trans1.Commit();
                }

                if ( stylesToImport.Count > 0 )
                {
                    using ( var trans = Active.Document.TransactionManager.StartLockedTransaction() )
                    {
                        var map = new IdMapping();
                        Active.Database.WblockCloneObjects( stylesToImport,
                                                                    Active.Database.MLeaderStyleDictionaryId,
                                                                    map,
                                                                    DuplicateRecordCloning.MangleName,
                                                                    false );

                        var targetDb = Active.Database;
                        var mLds = trans.GetObject( targetDb.MLeaderStyleDictionaryId, OpenMode.ForRead ) as DBDictionary;

                        if ( mLds.Contains( styleName ) )
                        {
                            hodInfoStyle.PostMLeaderStyleToDb( targetDb, styleName );

                            trans.AddNewlyCreatedDBObject( hodInfoStyle, true );
                        }

                        trans.Commit();
                    }

                    return true;
                }

                return false;
            }
        }

        /// <summary>
        /// Returns the id of the copy inside targetDb, or ObjectId.Null when the file is missing or
        /// has no style with that name.
        /// </summary>
        private static ObjectId CloneMLeaderStyle( Database targetDb, string sourceFile, string mLeaderStyleName )
        {
            var fileInfo = new FileInfo( sourceFile );

            if ( !fileInfo.Exists ) return ObjectId.Null;

            var returnId = ObjectId.Null;

            using ( var extDb = new Database( false, true ) )
            {
                // The source file is read with FileShare.Read into a side database that is
                // disposed once the clone is done.
                extDb.ReadDwgFile( sourceFile, FileShare.Read, false, "" );

                using ( var trans = extDb.TransactionManager.StartTransaction() )
                {
                    var mLds = trans.GetObject( extDb.MLeaderStyleDictionaryId, OpenMode.ForRead ) as DBDictionary;

                    if ( mLds.Contains( mLeaderStyleName ) )
                    {
                        returnId = mLds.GetAt( mLeaderStyleName );

                        var map = new IdMapping();
                        var ids = new ObjectIdCollection();
                        ids.Add( returnId );
                        extDb.WblockCloneObjects( ids,
                                                        targetDb.MLeaderStyleDictionaryId,
                                                        map,
                                                        DuplicateRecordCloning.MangleName,
                                                        false );

                        trans.Commit();

                        // The IdMapping translates the source id into the id of the clone in
                        // targetDb, so the caller gets an id it can open through the active
                        // drawing's transaction.
                        returnId = map[ returnId ].Value;
                    }
                }
            }

            return returnId;
        }
    }
}
