using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.Runtime;

namespace ZALBENEX.AutoCAD_Extensions
{
    using Autodesk.AutoCAD.DatabaseServices;
    using Application = Autodesk.AutoCAD.ApplicationServices.Application;
    using Transaction = Autodesk.AutoCAD.DatabaseServices.Transaction;
    using TransactionManager = Autodesk.AutoCAD.ApplicationServices.TransactionManager;

    /// <summary>
    /// A transaction that has a document lock.
    /// When the transaction is committed, the document lock will go away as well.
    /// </summary>
    public class LockedTransaction : Transaction
    {
        /// <summary>
        /// The lock is owned by this transaction and is released in Dispose.
        /// </summary>
        private DocumentLock docLock;

        /// <summary>
        /// Creates a new Locked Transaction from a Transaction and an (already instaniated) DocumentLock.
        /// </summary>
        /// <param name="trx"></param>
        /// <param name="docLock"></param>
        public LockedTransaction(Transaction trx, DocumentLock docLock) : base(trx.UnmanagedObject, trx.AutoDelete)
        {
            // The unmanaged transaction is detached from the wrapper passed in and its finalizer
            // is suppressed, so only this object owns the native transaction and it is not freed
            // twice.
            Interop.DetachUnmanagedObject(trx);
            System.GC.SuppressFinalize(trx);
            this.docLock = docLock;
        }

        /// <inheritdoc/>
        ///
        /// <remarks>When you are done with the Transaction, you want to make sure you call dispose on it to
        /// get rid of the lock.</remarks>
        protected override void Dispose(bool disposing)
        {
            // The transaction is ended before the lock is released, so the document stays locked
            // until its changes are either committed or aborted.
            base.Dispose(disposing);
            if (disposing)
            {
                // The lock is released only on an explicit Dispose and never from the finalizer,
                // so if Dispose is not called the document stays locked.
                docLock.Dispose();
            }
        }
    }

    /// <summary>
    /// An extension to the AutoCAD TransactionManager class.
    /// </summary>
    public static class TransactionManagerExtensions
    {
        /// <summary>
        /// Starts a transaction that has locked the document.  The document
        /// lock will expire when the transaction is committed.
        /// </summary>
        /// <param name="tm">The transaction manager.</param>
        public static LockedTransaction StartLockedTransaction(this TransactionManager tm)
        {
            // This always locks the MDI active document, whichever database the transaction
            // manager belongs to; if no document is active, this call fails before any transaction
            // is started.
            DocumentLock docLock = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.LockDocument();
            return new LockedTransaction(tm.StartTransaction(), docLock);
        }

        /// <summary>
        /// Starts a transaction that has locked the document.  The document
        /// lock will expire when the transaction is committed.
        /// </summary>
        /// <param name="tm">The transaction manager.</param>
        /// <param name="lockMode">The lock mode.</param>
        /// <param name="globalCommandName">A command name that would release the lock in the case
        /// of an ad-hoc lock.</param>
        /// <param name="localCommandName">A local command name while executing a non-AutoCAD command.</param>
        /// <param name="promptIfFails">A flag indicating whether the command should be cancelled right away,
        /// or at the end of executing the current command.</param>
        public static LockedTransaction StartLockedTransaction(this TransactionManager tm,
            DocumentLockMode lockMode, string globalCommandName,
            string localCommandName, bool promptIfFails)
        {
            // Same as the overload above, but the lock mode and command names are passed straight
            // through to LockDocument.
            DocumentLock docLock = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.LockDocument(lockMode,
                globalCommandName, localCommandName, promptIfFails);
            return new LockedTransaction(tm.StartTransaction(), docLock);
        }
    }
}
