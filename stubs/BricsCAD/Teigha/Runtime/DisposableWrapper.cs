// Stand-in for the BricsCAD .NET API (Teigha.Runtime): plain in-memory replacement, BricsCAD can't be had here.
using System;

namespace Teigha.Runtime
{
    /// <summary>Base of every API object. The "unmanaged object" is only an identity token here
    /// (transactions use it to find their shared state, see Transaction).</summary>
    public partial class DisposableWrapper : IDisposable
    {
        [NonSerialized] private IntPtr _unmanagedObject;
        [NonSerialized] private bool _autoDelete;
        [NonSerialized] private bool _isDisposed;

        protected DisposableWrapper() { _autoDelete = true; }

        protected DisposableWrapper(IntPtr unmanagedObject, bool autoDelete)
        {
            _unmanagedObject = unmanagedObject;
            _autoDelete = autoDelete;
        }

        public IntPtr UnmanagedObject => _unmanagedObject;

        public bool AutoDelete => _autoDelete;

        public void Dispose()
        {
            if (_isDisposed) return;
            Dispose(true);
            _isDisposed = true;
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing) { }

        internal void DetachUnmanaged()
        {
            _unmanagedObject = IntPtr.Zero;
            _autoDelete = false;
        }

        /// <summary>Clears the disposed flag of a fresh copy made by reflection.</summary>
        internal void ResetWrapperState()
        {
            _unmanagedObject = IntPtr.Zero;
            _isDisposed = false;
            _autoDelete = true;
        }
    }

    public static partial class Interop
    {
        /// <summary>Detaches the wrapper from its object: the wrapper no longer owns it, so
        /// disposing the wrapper does nothing to the object.</summary>
        public static void DetachUnmanagedObject(DisposableWrapper wrapper)
        {
            if (wrapper == null) throw new Exception(ErrorStatus.NullObjectPointer);
            wrapper.DetachUnmanaged();
        }
    }
}
