/*
 * Wraps a native view so managed code can load pages, read and change its size, position,
 * visibility and input state, run scripts, and bind handlers to page calls and events. Every
 * native call goes through one of two P/Invoke classes, chosen on each call by
 * PlatformDetector.IsMac: the iOS binding when true, the Android binding otherwise. A View holds a
 * pointer to its native object and a flag saying whether it owns that object. When it owns the
 * object, Dispose or the finalizer deletes it once and then zeroes the pointer. Handlers are first
 * registered in the managed Binder, and only the thunk and id it returns reach native code.
 */
using Coherent.UI.Interop;
using System;
using System.Runtime.InteropServices;

namespace Coherent.UI.Mobile
{
    /// <summary>
    /// View is a primary game interface. Use it to display HTML content or to manipulate the embedded browser
    /// </summary>
    public class View : IDisposable {
        /// <summary>
        /// Native pointer paired with this wrapper; HandleRef keeps the wrapper from being
        /// collected while a platform invoke that uses the handle is still running. Dispose
        /// replaces it with a zero handle, which marks the view as released.
        /// </summary>
        private HandleRef swigCPtr;
        /// <summary>
        /// Mark the object to be deleted when garbage collecting
        /// </summary>
        protected bool swigCMemOwn;

        /// <summary>
        /// Created together with the view in the internal constructor. Its Register results feed
        /// BindCall and RegisterForEvent, Dispose disposes it, and Destroy calls its
        /// RemoveInstance.
        /// </summary>
        internal Coherent.UI.Binding.Binder Binder;

        /// <summary>
        /// Wraps an existing native pointer. cMemoryOwn decides whether Dispose deletes the native
        /// object or only drops the pointer, and every View gets its own Binder here, including
        /// views made by the public constructor.
        /// </summary>
        internal View(IntPtr cPtr, bool cMemoryOwn) {
            swigCMemOwn = cMemoryOwn;
            swigCPtr = new HandleRef(this, cPtr);
            Binder = new Coherent.UI.Binding.Binder(this);
        }

        /// <summary>
        /// Creates a native view from the creation settings and loads path. The view owns its
        /// native object, so Dispose deletes it.
        /// </summary>
        public View(ViewInfo info, string path) : this((PlatformDetector.IsMac) ? CoherentUI_NativePINVOKE_iOS.new_View(ViewInfo.getCPtr(info), path) : CoherentUI_NativePINVOKE_Android.new_View(ViewInfo.getCPtr(info), path), true) {
        }

        /// <summary>
        /// Returns a zero handle for null rather than reading a field of a missing object. For a
        /// disposed view, the stored handle is already zero, so the native side gets a null pointer
        /// in both cases.
        /// </summary>
        internal static HandleRef getCPtr(View obj) {
            return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
        }

        /// <summary>
        /// Destructor, frees the memory of the underlying object
        /// </summary>
        ~View() {
            // Dispose calls GC.SuppressFinalize, so after an explicit Dispose this finalizer no
            // longer runs; it covers views that were dropped without being disposed.
            Dispose();
        }

        /// <summary> 
        /// Explicitly free the memory of the underlying object
        /// </summary>
        public virtual void Dispose() {
            // Locking the wrapper serializes concurrent Dispose calls, so the native delete and
            // the Binder disposal cannot both run twice.
            lock (this) {
                // A zero handle means the view was already released. In that case the method only
                // repeats GC.SuppressFinalize and does nothing else.
                if (swigCPtr.Handle != IntPtr.Zero) {
                    if (swigCMemOwn) {
                        // The flag is cleared before the native delete. If the delete throws, a
                        // later Dispose finds the flag false and skips the delete, only zeroing
                        // the handle.
                        swigCMemOwn = false;
                        if (PlatformDetector.IsMac)
                        {
                            CoherentUI_NativePINVOKE_iOS.delete_View(swigCPtr);
                        }
                        else
                        {
                            CoherentUI_NativePINVOKE_Android.delete_View(swigCPtr);
                        }
                    }
                    // The handle is zeroed whether or not the view owned the native object, so a
                    // non-owning wrapper also stops pointing at it.
                    swigCPtr = new HandleRef(null, IntPtr.Zero);
                    // Reached only while the handle was still non-zero, so each view disposes its
                    // Binder once.
                    Binder.Dispose();
                }
                GC.SuppressFinalize(this);
            }
        }

        /// <summary>
        /// Parameterless callbacks from the view. All callbacks are asynchronous.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="handler"></param>
        public void BindCall(string name, Delegate handler) {
            // The handler is registered in the managed Binder first. Only the thunk delegate and
            // numeric id it returns are passed to native code, which never receives the handler
            // delegate itself.
            var r = Binder.Register(name, handler);
            BindCallInternal(name, r.thunk, r.id);
        }

        /// <summary>
        /// Registers an existing event on the View.  This is useful to cancel events on the C++ side of the SDK and to prevent other listeners on the HTML side from being invoked.
        ///
        /// The handler is guaranteed to be called before other listeners in the current HTML page.  There are no restrictions about when handlers are called in respect to the other HTML pages.
        ///
        /// </summary>
        /// <param name="name"> - the name of the event</param>
        /// <param name="handler"></param>
        public void RegisterForEvent(string name, Delegate handler) {
            // Follows the same two steps as BindCall, but ends in the native event registration
            // instead of the call binding.
            var r = Binder.Register(name, handler);
            RegisterForEventInternal(name, r.thunk, r.id);
        }

        /// <summary>
        /// Generates a script error notification. Not supported on this platform.
        /// </summary>
        /// <param name="errror"></param>
        /// <param name="message"></param>
        public void SetScriptError(ScriptCallErrorType errror, string message) {
            // Throws a plain Exception on every call, without using either argument.
            throw new Exception("not implemented");
        }


        
        #region Implementation
        /// <summary>
        /// Asks the native side to destroy the view and removes the Binder instance. It leaves
        /// swigCPtr and swigCMemOwn unchanged, so a later Dispose still runs its own delete step
        /// when the view owns its native object.
        /// </summary>
        public virtual void Destroy() {
            if (PlatformDetector.IsMac)
            {
                CoherentUI_NativePINVOKE_iOS.View_Destroy(swigCPtr);
            }
            else
            {
                CoherentUI_NativePINVOKE_Android.View_Destroy(swigCPtr);
            }
            Binder.RemoveInstance();
        }

        /// <summary>
        /// Returns the native value cast to int; GetHeight works the same way.
        /// </summary>
        public virtual int GetWidth() {
            int ret;
            if (PlatformDetector.IsMac)
            {
                ret = (int)CoherentUI_NativePINVOKE_iOS.View_GetWidth(swigCPtr);
            }
            else
            {
                ret = (int)CoherentUI_NativePINVOKE_Android.View_GetWidth(swigCPtr);
            }
            return ret;
        }

        public virtual int GetHeight() {
            int ret;
            if (PlatformDetector.IsMac)
            {
                ret = (int)CoherentUI_NativePINVOKE_iOS.View_GetHeight(swigCPtr);
            }
            else
            {
                ret = (int)CoherentUI_NativePINVOKE_Android.View_GetHeight(swigCPtr);
            }
            return ret;
        }

        public virtual void SetShow(bool show) {
            if (PlatformDetector.IsMac)
            {
                CoherentUI_NativePINVOKE_iOS.View_SetShow(swigCPtr, show);
            }
            else
            {
                CoherentUI_NativePINVOKE_Android.View_SetShow(swigCPtr, show);
            }
        }

        public virtual bool IsShowing() {
            bool ret;
            if (PlatformDetector.IsMac)
            {
                ret = CoherentUI_NativePINVOKE_iOS.View_IsShowing(swigCPtr);
            }
            else
            {
                ret = CoherentUI_NativePINVOKE_Android.View_IsShowing(swigCPtr);
            }
            return ret;
        }

        /// <summary>
        /// Coordinates are unsigned here, so a negative position cannot be passed, while ViewInfo.X
        /// and Y are signed ints.
        /// </summary>
        public virtual void Move(uint x, uint y) {
            if (PlatformDetector.IsMac)
            {
                CoherentUI_NativePINVOKE_iOS.View_Move(swigCPtr, x, y);
            }
            else
            {
                CoherentUI_NativePINVOKE_Android.View_Move(swigCPtr, x, y);
            }
        }

        /// <summary>
        /// Sizes are unsigned here, while ViewInfo.Width and Height are signed ints.
        /// </summary>
        public virtual void Resize(uint width, uint height) {
            if (PlatformDetector.IsMac)
            {
                CoherentUI_NativePINVOKE_iOS.View_Resize(swigCPtr, width, height);
            }
            else
            {
                CoherentUI_NativePINVOKE_Android.View_Resize(swigCPtr, width, height);
            }
        }

        public virtual bool IsTransparent() {
            bool ret;
            if (PlatformDetector.IsMac)
            {
                ret = CoherentUI_NativePINVOKE_iOS.View_IsTransparent(swigCPtr);
            }
            else
            {
                ret = CoherentUI_NativePINVOKE_Android.View_IsTransparent(swigCPtr);
            }
            return ret;
        }

        public virtual bool SupportsClickThrough() {
            bool ret;
            if (PlatformDetector.IsMac)
            {
                ret = CoherentUI_NativePINVOKE_iOS.View_SupportsClickThrough(swigCPtr);
            }
            else
            {
                ret = CoherentUI_NativePINVOKE_Android.View_SupportsClickThrough(swigCPtr);
            }
            return ret;
        }

        /// <summary>
        /// Passes path unchanged to the native view. GetCurentViewPath, GetLastRequestedPath,
        /// GetLastLoadedPath and GetLastFailedPath each read a path string back from the native
        /// side on every call.
        /// </summary>
        public virtual void Load(string path) {
            if (PlatformDetector.IsMac)
            {
                CoherentUI_NativePINVOKE_iOS.View_Load(swigCPtr, path);
            }
            else
            {
                CoherentUI_NativePINVOKE_Android.View_Load(swigCPtr, path);
            }
        }

        public virtual void Reload(bool ignoreCache) {
            if (PlatformDetector.IsMac)
            {
                CoherentUI_NativePINVOKE_iOS.View_Reload(swigCPtr, ignoreCache);
            }
            else
            {
                CoherentUI_NativePINVOKE_Android.View_Reload(swigCPtr, ignoreCache);
            }
        }

        public virtual bool HasLoadedEverything() {
            bool ret;
            if (PlatformDetector.IsMac)
            {
                ret = CoherentUI_NativePINVOKE_iOS.View_HasLoadedEverything(swigCPtr);
            }
            else
            {
                ret = CoherentUI_NativePINVOKE_Android.View_HasLoadedEverything(swigCPtr);
            }
            return ret;
        }

        public virtual string GetCurentViewPath() {
            string ret;
            if (PlatformDetector.IsMac)
            {
                ret = CoherentUI_NativePINVOKE_iOS.View_GetCurentViewPath(swigCPtr);
            }
            else
            {
                ret = CoherentUI_NativePINVOKE_Android.View_GetCurentViewPath(swigCPtr);
            }
            return ret;
        }

        public virtual string GetLastRequestedPath() {
            string ret;
            if (PlatformDetector.IsMac)
            {
                ret = CoherentUI_NativePINVOKE_iOS.View_GetLastRequestedPath(swigCPtr);
            }
            else
            {
                ret = CoherentUI_NativePINVOKE_Android.View_GetLastRequestedPath(swigCPtr);
            }
            return ret;
        }

        public virtual string GetLastLoadedPath() {
            string ret;
            if (PlatformDetector.IsMac)
            {
                ret = CoherentUI_NativePINVOKE_iOS.View_GetLastLoadedPath(swigCPtr);
            }
            else
            {
                ret = CoherentUI_NativePINVOKE_Android.View_GetLastLoadedPath(swigCPtr);
            }
            return ret;
        }

        public virtual string GetLastFailedPath() {
            string ret;
            if (PlatformDetector.IsMac)
            {
                ret = CoherentUI_NativePINVOKE_iOS.View_GetLastFailedPath(swigCPtr);
            }
            else
            {
                ret = CoherentUI_NativePINVOKE_Android.View_GetLastFailedPath(swigCPtr);
            }
            return ret;
        }

        public virtual uint GetId() {
            uint ret;
            if (PlatformDetector.IsMac)
            {
                ret = CoherentUI_NativePINVOKE_iOS.View_GetId(swigCPtr);
            }
            else
            {
                ret = CoherentUI_NativePINVOKE_Android.View_GetId(swigCPtr);
            }
            return ret;
        }

        /// <summary>
        /// Sends the script text unchanged; this method neither waits for nor returns any result.
        /// </summary>
        public virtual void ExecuteScript(string script) {
            if (PlatformDetector.IsMac)
            {
                CoherentUI_NativePINVOKE_iOS.View_ExecuteScript(swigCPtr, script);
            }
            else
            {
                CoherentUI_NativePINVOKE_Android.View_ExecuteScript(swigCPtr, script);
            }
        }

        public virtual void InterceptURLRequests(bool intercept) {
            if (PlatformDetector.IsMac)
            {
                CoherentUI_NativePINVOKE_iOS.View_InterceptURLRequests(swigCPtr, intercept);
            }
            else
            {
                CoherentUI_NativePINVOKE_Android.View_InterceptURLRequests(swigCPtr, intercept);
            }
        }

        public virtual void GoBack() {
            if (PlatformDetector.IsMac)
            {
                CoherentUI_NativePINVOKE_iOS.View_GoBack(swigCPtr);
            }
            else
            {
                CoherentUI_NativePINVOKE_Android.View_GoBack(swigCPtr);
            }
        }

        public virtual void GoForward() {
            if (PlatformDetector.IsMac)
            {
                CoherentUI_NativePINVOKE_iOS.View_GoForward(swigCPtr);
            }
            else
            {
                CoherentUI_NativePINVOKE_Android.View_GoForward(swigCPtr);
            }
        }

        /// <summary>
        /// The enum is sent as its int value. GetInputState casts the native int back, and because
        /// C# enum casts do not check values, a number with no named ViewInputState member is
        /// returned as it is.
        /// </summary>
        public virtual void SetInputState(ViewInputState state) {
            if (PlatformDetector.IsMac)
            {
                CoherentUI_NativePINVOKE_iOS.View_SetInputState(swigCPtr, (int)state);
            }
            else
            {
                CoherentUI_NativePINVOKE_Android.View_SetInputState(swigCPtr, (int)state);
            }
        }

        public virtual ViewInputState GetInputState() {
            ViewInputState ret;
            if (PlatformDetector.IsMac)
            {
                ret = (ViewInputState)CoherentUI_NativePINVOKE_iOS.View_GetInputState(swigCPtr);
            }
            else
            {
                ret = (ViewInputState)CoherentUI_NativePINVOKE_Android.View_GetInputState(swigCPtr);
            }
            return ret;
        }

        public virtual void TriggerEvent(string name) {
            if (PlatformDetector.IsMac)
            {
                CoherentUI_NativePINVOKE_iOS.View_TriggerEvent(swigCPtr, name);
            }
            else
            {
                CoherentUI_NativePINVOKE_Android.View_TriggerEvent(swigCPtr, name);
            }
        }

        /// <summary>
        /// Shared final step of BindCall. handler is the thunk returned by Binder.Register, not the
        /// user's delegate, and id is the number returned with it.
        /// </summary>
        private void BindCallInternal(string name, Coherent.UI.Binding.ManagedCallbackAOT handler, int id) {
            if (PlatformDetector.IsMac)
            {
                CoherentUI_NativePINVOKE_iOS.View_BindCallInternal(swigCPtr, name, handler, id);
            }
            else
            {
                CoherentUI_NativePINVOKE_Android.View_BindCallInternal(swigCPtr, name, handler, id);
            }
        }

        /// <summary>
        /// Shared final step of RegisterForEvent, taking the same thunk and id pair from
        /// Binder.Register.
        /// </summary>
        private void RegisterForEventInternal(string name, Coherent.UI.Binding.ManagedCallbackAOT handler, int id) {
            if (PlatformDetector.IsMac)
            {
                CoherentUI_NativePINVOKE_iOS.View_RegisterForEventInternal(swigCPtr, name, handler, id);
            }
            else
            {
                CoherentUI_NativePINVOKE_Android.View_RegisterForEventInternal(swigCPtr, name, handler, id);
            }
        }

        /// <summary>
        /// Builds a new DotNetBinder wrapper on each call, or returns null when the native side
        /// reports a zero pointer. It passes false as the second argument, the same position where
        /// View's own internal constructor takes its ownership flag.
        /// </summary>
        internal DotNetBinder GetBinder() {
            IntPtr cPtr;
            if (PlatformDetector.IsMac)
            {
                cPtr = CoherentUI_NativePINVOKE_iOS.View_GetBinder(swigCPtr);
            }
            else
            {
                cPtr = CoherentUI_NativePINVOKE_Android.View_GetBinder(swigCPtr);
            }
            DotNetBinder ret = (cPtr == IntPtr.Zero) ? null : new DotNetBinder(cPtr, false);
            return ret;
        }

        /// <summary>
        /// Passes the raw state and character ints straight to the native key dispatch, with no
        /// translation or validation here.
        /// </summary>
        public void DispatchKeyEventInternal(int state, int character) {
            if (PlatformDetector.IsMac)
            {
                CoherentUI_NativePINVOKE_iOS.View_DispatchKeyEventInternal(swigCPtr, state, character);
            }
            else
            {
                CoherentUI_NativePINVOKE_Android.View_DispatchKeyEventInternal(swigCPtr, state, character);
            }
        }
        #endregion
    }
}
