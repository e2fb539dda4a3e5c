/*
 * Pairs a transaction with a document lock, so one using block both locks the active document and
 * runs the transaction. The lock is released when the transaction is disposed.
 */
using Teigha.DatabaseServices;
using Bricscad.ApplicationServices;
using TransactionManager = Bricscad.ApplicationServices.TransactionManager;

namespace ZALBENEX.AutoCAD_Extensions{
    public class LockedTransaction : Transaction{
        DocumentLock docLock;
        public LockedTransaction(Transaction trx, DocumentLock docLock)
          : base(trx.UnmanagedObject, trx.AutoDelete){
            // The new object now owns the unmanaged transaction, so the original wrapper is
            // detached and its finalizer suppressed to keep it from releasing the same object.
            Teigha.Runtime.Interop.DetachUnmanagedObject(trx);
            System.GC.SuppressFinalize(trx);
            this.docLock = docLock;
        }

        protected override void Dispose(bool disposing){
            // The transaction ends before the document lock is released.
            base.Dispose(disposing);
            if (disposing) docLock.Dispose();
        }
    }

    public static class TransactionManagerExtensions{
        public static LockedTransaction StartLockedTransaction(this TransactionManager tm)
        {
            var docLock = Application.DocumentManager.MdiActiveDocument.LockDocument();
            return new LockedTransaction(tm.StartTransaction(), docLock);
        }
        
        public static LockedTransaction StartLockedTransaction(this TransactionManager tm, DocumentLockMode lockMode, string globalCommandName, string localCommandName, bool promptIfFails)
        {
            var docLock = Application.DocumentManager.MdiActiveDocument.LockDocument(lockMode, globalCommandName, localCommandName, promptIfFails);
            return new LockedTransaction(tm.StartTransaction(), docLock);
        }
    }
}
