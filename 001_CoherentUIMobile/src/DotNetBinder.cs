using System;
using System.Runtime.InteropServices;

namespace Coherent.UI.Interop
{
    /// <summary>
    /// Wraps the native binder of a view. The native binder stays with its view.
    /// </summary>
    internal class DotNetBinder {
        private HandleRef swigCPtr;
        /// <summary>
        /// Mark the object to be deleted when garbage collecting
        /// </summary>
        protected bool swigCMemOwn;

        internal DotNetBinder(IntPtr cPtr, bool cMemoryOwn) {
            swigCMemOwn = cMemoryOwn;
            swigCPtr = new HandleRef(this, cPtr);
        }
    }
}
