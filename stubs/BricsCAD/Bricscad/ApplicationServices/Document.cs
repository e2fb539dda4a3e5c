// Stand-in for the BricsCAD .NET API (Bricscad.ApplicationServices: Document, DocumentCollection, DocumentLock,
// TransactionManager): plain in-memory replacement, BricsCAD can't be had here.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Bricscad.EditorInput;
using Bricscad.Host;
using Teigha.DatabaseServices;
using Teigha.Geometry;
using Teigha.Runtime;

namespace Bricscad.ApplicationServices
{
    /// <summary>How a document is locked.</summary>
    public enum DocumentLockMode
    {
        NotLocked = 0,
        AutoWrite = 1,
        NotLockedAutoWrite = 2,
        ProtectedAutoWrite = 4,
        Read = 8,
        Write = 16,
        ExclusiveWrite = 32
    }

    /// <summary>A lock on a document; disposing it releases the lock.</summary>
    public partial class DocumentLock : IDisposable
    {
        private Document document;

        internal DocumentLock(Document document, DocumentLockMode mode)
        {
            this.document = document;
            Mode = mode;
            document.LockCount++;
        }

        internal DocumentLockMode Mode { get; }

        /// <summary>Releases the lock (once).</summary>
        public void Dispose()
        {
            if (document == null) return;
            document.LockCount--;
            document = null;
        }
    }

    /// <summary>
    /// The document's transaction manager: the database's own transaction manager under the
    /// ApplicationServices name (which the program's StartLockedTransaction extends).
    /// </summary>
    public partial class TransactionManager : Teigha.DatabaseServices.TransactionManager
    {
        internal TransactionManager(Database database) : base(database) { }
    }

    /// <summary>An open drawing: its database, editor and command state.</summary>
    public partial class Document : DisposableWrapper
    {
        private readonly Database database;
        private readonly Editor editor;
        private TransactionManager transactionManager;

        internal Document(Database database, string fullPath)
        {
            this.database = database;
            Name = fullPath;
            editor = new Editor(this);
            View = new HostView();
        }

        /// <summary>The drawing's database.</summary>
        public Database Database => database;

        /// <summary>The command-line editor of this document.</summary>
        public Editor Editor => editor;

        /// <summary>The drawing's full path.</summary>
        public string Name { get; internal set; }

        /// <summary>The transaction manager of the drawing's database.</summary>
        public TransactionManager TransactionManager => transactionManager ?? (transactionManager = new TransactionManager(database));

        /// <summary>Raised when the pickfirst (implied) selection changes.</summary>
        public event EventHandler ImpliedSelectionChanged;

        /// <summary>Locks the document for writing.</summary>
        public DocumentLock LockDocument() => new DocumentLock(this, DocumentLockMode.Write);

        /// <summary>Locks the document in the given mode.</summary>
        public DocumentLock LockDocument(DocumentLockMode lockMode, string globalCommandName, string localCommandName, bool promptIfFails)
            => new DocumentLock(this, lockMode);

        /// <summary>
        /// Queues <paramref name="command"/> as if typed on the command line: a space or newline ends
        /// each word (Enter). Sent while a prompt waits (from a palette or dialog event) it answers
        /// that prompt; sent from a running command it runs after the command ends.
        /// </summary>
        public void SendStringToExecute(string command, bool activate, bool wrapUpInactiveDoc, bool echoCommand)
        {
            if (command == null)
                throw new Teigha.Runtime.Exception(ErrorStatus.InvalidInput);
            HostRuntime.SendString(this, command);
        }

        // ---- stand-in internals ----

        /// <summary>Number of locks held (LockDocument not yet disposed).</summary>
        internal int LockCount { get; set; }

        /// <summary>The pickfirst selection.</summary>
        internal readonly List<ObjectId> ImpliedSelection = new List<ObjectId>();

        /// <summary>The view shown (VIEWSIZE is its height).</summary>
        internal HostView View { get; }

        internal double PlineWidth { get; set; }

        /// <summary>One instance per class of the plug-in's instance command methods.</summary>
        internal readonly Dictionary<Type, object> CommandInstances = new Dictionary<Type, object>();

        internal void RaiseImpliedSelectionChanged() => ImpliedSelectionChanged?.Invoke(this, EventArgs.Empty);

        /// <summary>CLAYER: the name of the database's current layer.</summary>
        internal string CurrentLayerName
        {
            get
            {
                using (var tr = database.TransactionManager.StartOpenCloseTransaction())
                {
                    var rec = (LayerTableRecord)tr.GetObject(database.Clayer, OpenMode.ForRead);
                    var name = rec.Name;
                    tr.Commit();
                    return name;
                }
            }
            set
            {
                using (var tr = database.TransactionManager.StartOpenCloseTransaction())
                {
                    var table = (LayerTable)tr.GetObject(database.LayerTableId, OpenMode.ForRead);
                    if (string.IsNullOrEmpty(value) || !table.Has(value))
                        throw new Teigha.Runtime.Exception(ErrorStatus.InvalidInput);
                    database.Clayer = table[value];
                    tr.Commit();
                }
            }
        }
    }

    /// <summary>Handler of the DocumentCollection events.</summary>
    public delegate void DocumentCollectionEventHandler(object sender, DocumentCollectionEventArgs e);

    /// <summary>Arguments of the DocumentCollection events.</summary>
    public partial class DocumentCollectionEventArgs : EventArgs
    {
        public DocumentCollectionEventArgs(Document document) { Document = document; }

        /// <summary>The document concerned.</summary>
        public Document Document { get; }
    }

    /// <summary>The open documents and the active one.</summary>
    public partial class DocumentCollection : IEnumerable
    {
        private readonly List<Document> documents = new List<Document>();
        private Document active;

        internal DocumentCollection() { }

        /// <summary>The active document (null when none is open).</summary>
        public Document MdiActiveDocument => active;

        public IEnumerator GetEnumerator() => documents.ToArray().GetEnumerator();

        public event DocumentCollectionEventHandler DocumentCreated;
        public event DocumentCollectionEventHandler DocumentActivated;
        public event DocumentCollectionEventHandler DocumentBecameCurrent;

        internal IList<Document> Documents => documents;

        /// <summary>Adds an opened drawing and makes it active.</summary>
        internal Document Add(Database database, string fullPath)
        {
            var doc = new Document(database, fullPath);
            documents.Add(doc);
            DocumentCreated?.Invoke(this, new DocumentCollectionEventArgs(doc));
            Activate(doc);
            return doc;
        }

        /// <summary>Makes <paramref name="doc"/> the active document.</summary>
        internal void Activate(Document doc)
        {
            if (doc == active) return;
            active = doc;
            if (doc == null) return;
            DocumentBecameCurrent?.Invoke(this, new DocumentCollectionEventArgs(doc));
            DocumentActivated?.Invoke(this, new DocumentCollectionEventArgs(doc));
        }

        /// <summary>Closes <paramref name="doc"/>; another open document becomes active.</summary>
        internal void Close(Document doc)
        {
            if (!documents.Contains(doc)) return;
            documents.Remove(doc);
            if (active == doc)
            {
                active = null;
                Activate(documents.Count > 0 ? documents[documents.Count - 1] : null);
            }
        }
    }
}
