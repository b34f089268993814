using Coherent.UI.Mobile;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Coherent.UI.Binding
{
    /// <summary>
    /// Native code calls back through this delegate with the id that Binder.Register handed out.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void ManagedCallbackAOT(int id);

    /// <summary>
    /// Keeps the managed handlers of one view. Native code calls the shared thunk with an id and
    /// the handler registered under that id runs.
    /// </summary>
    internal class Binder : IDisposable {
        /// <summary>
        /// Handlers of all views by id.
        /// </summary>
        private static readonly Dictionary<int, Delegate> handlers = new Dictionary<int, Delegate>();
        private static int lastId;
        /// <summary>
        /// The one thunk given to native code. This static field keeps it alive for as long as
        /// native code may call it.
        /// </summary>
        private static readonly ManagedCallbackAOT thunk = Invoke;
        /// <summary>
        /// Ids registered through this view.
        /// </summary>
        private readonly List<int> ids = new List<int>();

        public Binder(View view) {
        }

        public (ManagedCallbackAOT thunk, int id) Register(string name, Delegate handler) {
            lock (handlers) {
                int id = ++lastId;
                handlers[id] = handler;
                ids.Add(id);
                return (thunk, id);
            }
        }

        /// <summary>
        /// Callbacks are parameterless. An id whose handler was removed does nothing.
        /// </summary>
        private static void Invoke(int id) {
            Delegate handler;
            lock (handlers) {
                handlers.TryGetValue(id, out handler);
            }
            handler?.DynamicInvoke();
        }

        /// <summary>
        /// Drops this view's handlers.
        /// </summary>
        public void RemoveInstance() {
            lock (handlers) {
                foreach (int id in ids) {
                    handlers.Remove(id);
                }
                ids.Clear();
            }
        }

        public void Dispose() {
            RemoveInstance();
        }
    }
}
