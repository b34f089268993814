/*
 * Wraps two native structures: ViewError, an error code with message text, and ViewInfo, the
 * creation settings that View's public constructor reads through ViewInfo.getCPtr. Each property
 * getter and setter goes straight to the native field, through the iOS binding when
 * PlatformDetector.IsMac is true and the Android binding otherwise, so no value is cached on the
 * managed side. The public constructors create a native object that the wrapper owns. The internal
 * constructors wrap an existing pointer with an ownership flag chosen by the caller. Dispose and
 * the finalizers release the native object once, in the same way as View, but with no Binder to
 * clean up.
 */
using Coherent.UI.Interop;
using System;
using System.Runtime.InteropServices;

namespace Coherent.UI.Mobile
{
    /// <summary>
    /// Managed wrapper over a native error record; both of its properties read and write the native
    /// fields directly on every access.
    /// </summary>
    public class ViewError : IDisposable
    {
        /// <summary>
        /// Native pointer with this wrapper as its HandleRef owner; Dispose replaces it with a zero
        /// handle.
        /// </summary>
        private HandleRef swigCPtr;
        /// <summary>
        /// Mark the object to be deleted when garbage collecting
        /// </summary>
        protected bool swigCMemOwn;

        /// <summary>
        /// Wraps a pointer obtained elsewhere. With cMemoryOwn false, Dispose only drops the
        /// pointer and never deletes the native object.
        /// </summary>
        internal ViewError(IntPtr cPtr, bool cMemoryOwn)
        {
            swigCMemOwn = cMemoryOwn;
            swigCPtr = new HandleRef(this, cPtr);
        }

        /// <summary>
        /// Stored natively as an int. The getter casts it back to ViewErrorType without a range
        /// check, so unnamed values pass through, and the setter sends the enum's int value.
        /// </summary>
        public ViewErrorType ErrorCode
        {
            get
            {
                ViewErrorType ret;
                if (PlatformDetector.IsMac)
                {
                    ret = (ViewErrorType)CoherentUI_NativePINVOKE_iOS.ViewError_ErrorCode_get(swigCPtr);
                }
                else
                {
                    ret = (ViewErrorType)CoherentUI_NativePINVOKE_Android.ViewError_ErrorCode_get(swigCPtr);
                }
                return ret;
            }
            set
            {
                if (PlatformDetector.IsMac)
                {
                    CoherentUI_NativePINVOKE_iOS.ViewError_ErrorCode_set(swigCPtr, (int)value);
                }
                else
                {
                    CoherentUI_NativePINVOKE_Android.ViewError_ErrorCode_set(swigCPtr, (int)value);
                }
            }
        }

        /// <summary>
        /// The message text is marshalled to or from the native field on every access, so a read
        /// after a write fetches the value from native memory again.
        /// </summary>
        public string Error
        {
            get
            {
                string ret;
                if (PlatformDetector.IsMac)
                {
                    ret = CoherentUI_NativePINVOKE_iOS.ViewError_Error_get(swigCPtr);
                }
                else
                {
                    ret = CoherentUI_NativePINVOKE_Android.ViewError_Error_get(swigCPtr);
                }
                return ret;
            }
            set
            {
                if (PlatformDetector.IsMac)
                {
                    CoherentUI_NativePINVOKE_iOS.ViewError_Error_set(swigCPtr, value);
                }
                else
                {
                    CoherentUI_NativePINVOKE_Android.ViewError_Error_set(swigCPtr, value);
                }
            }
        }

        /// <summary>
        /// Creates a new native ViewError and takes ownership of it, so Dispose or the finalizer
        /// deletes it.
        /// </summary>
        public ViewError() : this((PlatformDetector.IsMac) ? CoherentUI_NativePINVOKE_iOS.new_ViewError() : CoherentUI_NativePINVOKE_Android.new_ViewError(), true)
        {
        }

        /// <summary>
        /// Returns a zero handle for null, so native calls receive a null pointer instead of this
        /// method throwing.
        /// </summary>
        internal static HandleRef getCPtr(ViewError obj)
        {
            return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
        }

        /// <summary>
        /// Destructor, frees the memory of the underlying object
        /// </summary>
        ~ViewError()
        {
            // Not reached once Dispose has run, because Dispose suppresses finalization.
            Dispose();
        }

        /// <summary> 
        /// Explicitly free the memory of the underlying object
        /// </summary>
        public virtual void Dispose()
        {
            // Serializes concurrent Dispose calls so the native delete runs at most once.
            lock (this)
            {
                if (swigCPtr.Handle != IntPtr.Zero)
                {
                    if (swigCMemOwn)
                    {
                        // Cleared before the delete, so a later Dispose never repeats it, even if
                        // this delete throws.
                        swigCMemOwn = false;
                        if (PlatformDetector.IsMac)
                        {
                            CoherentUI_NativePINVOKE_iOS.delete_ViewError(swigCPtr);
                        }
                        else
                        {
                            CoherentUI_NativePINVOKE_Android.delete_ViewError(swigCPtr);
                        }
                    }
                    // Zeroed whether or not the wrapper owned the object. Any later property
                    // access then passes a zero handle to the native accessors.
                    swigCPtr = new HandleRef(null, IntPtr.Zero);
                }
                // Called on every Dispose, repeats included, so the finalizer stays off once
                // Dispose has run.
                GC.SuppressFinalize(this);
            }
        }
    }

    /// <summary>
    /// Creation settings for a View. The View constructor passes this object's native pointer, so
    /// properties set before that call are the ones present in the native object when the View is
    /// created.
    /// </summary>
    public class ViewInfo : IDisposable
    {
        private HandleRef swigCPtr;
        /// <summary>
        /// Mark the object to be deleted when garbage collecting
        /// </summary>
        protected bool swigCMemOwn;

        /// <summary>
        /// Wraps an existing pointer; the cMemoryOwn flag works the same way as in ViewError.
        /// </summary>
        internal ViewInfo(IntPtr cPtr, bool cMemoryOwn)
        {
            swigCMemOwn = cMemoryOwn;
            swigCPtr = new HandleRef(this, cPtr);
        }

        /// <summary>
        /// Allocates a native ViewInfo with whatever defaults the native side sets. This wrapper
        /// owns it, so Dispose deletes it.
        /// </summary>
        public ViewInfo() : this((PlatformDetector.IsMac) ? CoherentUI_NativePINVOKE_iOS.new_ViewInfo() : CoherentUI_NativePINVOKE_Android.new_ViewInfo(), true)
        {
        }

        /// <summary>
        /// Like every ViewInfo property, this is a thin accessor on the native field, and nothing
        /// is stored in the wrapper.
        /// </summary>
        public bool ShowImmediately
        {
            get
            {
                bool ret;
                if (PlatformDetector.IsMac)
                {
                    ret = CoherentUI_NativePINVOKE_iOS.ViewInfo_ShowImmediately_get(swigCPtr);
                }
                else
                {
                    ret = CoherentUI_NativePINVOKE_Android.ViewInfo_ShowImmediately_get(swigCPtr);
                }
                return ret;
            }
            set
            {
                if (PlatformDetector.IsMac)
                {
                    CoherentUI_NativePINVOKE_iOS.ViewInfo_ShowImmediately_set(swigCPtr, value);
                }
                else
                {
                    CoherentUI_NativePINVOKE_Android.ViewInfo_ShowImmediately_set(swigCPtr, value);
                }
            }
        }

        /// <summary>
        /// Stored natively as an int. Casting back does not validate the value, and the setter
        /// sends the enum's int value.
        /// </summary>
        public ViewInputState InitialInputState
        {
            get
            {
                ViewInputState ret;
                if (PlatformDetector.IsMac)
                {
                    ret = (ViewInputState)CoherentUI_NativePINVOKE_iOS.ViewInfo_InitialInputState_get(swigCPtr);
                }
                else
                {
                    ret = (ViewInputState)CoherentUI_NativePINVOKE_Android.ViewInfo_InitialInputState_get(swigCPtr);
                }
                return ret;
            }
            set
            {
                if (PlatformDetector.IsMac)
                {
                    CoherentUI_NativePINVOKE_iOS.ViewInfo_InitialInputState_set(swigCPtr, (int)value);
                }
                else
                {
                    CoherentUI_NativePINVOKE_Android.ViewInfo_InitialInputState_set(swigCPtr, (int)value);
                }
            }
        }

        /// <summary>
        /// Signed here, though View.Resize takes unsigned sizes. The getter casts the native value
        /// to int and the setter passes value directly; Height follows the same pattern.
        /// </summary>
        public int Width
        {
            get
            {
                int ret;
                if (PlatformDetector.IsMac)
                {
                    ret = (int)CoherentUI_NativePINVOKE_iOS.ViewInfo_Width_get(swigCPtr);
                }
                else
                {
                    ret = (int)CoherentUI_NativePINVOKE_Android.ViewInfo_Width_get(swigCPtr);
                }
                return ret;
            }
            set
            {
                if (PlatformDetector.IsMac)
                {
                    CoherentUI_NativePINVOKE_iOS.ViewInfo_Width_set(swigCPtr, value);
                }
                else
                {
                    CoherentUI_NativePINVOKE_Android.ViewInfo_Width_set(swigCPtr, value);
                }
            }
        }

        public int Height
        {
            get
            {
                int ret;
                if (PlatformDetector.IsMac)
                {
                    ret = (int)CoherentUI_NativePINVOKE_iOS.ViewInfo_Height_get(swigCPtr);
                }
                else
                {
                    ret = (int)CoherentUI_NativePINVOKE_Android.ViewInfo_Height_get(swigCPtr);
                }
                return ret;
            }
            set
            {
                if (PlatformDetector.IsMac)
                {
                    CoherentUI_NativePINVOKE_iOS.ViewInfo_Height_set(swigCPtr, value);
                }
                else
                {
                    CoherentUI_NativePINVOKE_Android.ViewInfo_Height_set(swigCPtr, value);
                }
            }
        }

        /// <summary>
        /// X and Y are signed ints, while View.Move takes unsigned coordinates, so a negative start
        /// position can be set here but cannot be given to Move later.
        /// </summary>
        public int X
        {
            get
            {
                int ret;
                if (PlatformDetector.IsMac)
                {
                    ret = (int)CoherentUI_NativePINVOKE_iOS.ViewInfo_X_get(swigCPtr);
                }
                else
                {
                    ret = (int)CoherentUI_NativePINVOKE_Android.ViewInfo_X_get(swigCPtr);
                }
                return ret;
            }
            set
            {
                if (PlatformDetector.IsMac)
                {
                    CoherentUI_NativePINVOKE_iOS.ViewInfo_X_set(swigCPtr, value);
                }
                else
                {
                    CoherentUI_NativePINVOKE_Android.ViewInfo_X_set(swigCPtr, value);
                }
            }
        }

        public int Y
        {
            get
            {
                int ret;
                if (PlatformDetector.IsMac)
                {
                    ret = (int)CoherentUI_NativePINVOKE_iOS.ViewInfo_Y_get(swigCPtr);
                }
                else
                {
                    ret = (int)CoherentUI_NativePINVOKE_Android.ViewInfo_Y_get(swigCPtr);
                }
                return ret;
            }
            set
            {
                if (PlatformDetector.IsMac)
                {
                    CoherentUI_NativePINVOKE_iOS.ViewInfo_Y_set(swigCPtr, value);
                }
                else
                {
                    CoherentUI_NativePINVOKE_Android.ViewInfo_Y_set(swigCPtr, value);
                }
            }
        }

        public bool SupportClickThrough
        {
            get
            {
                bool ret;
                if (PlatformDetector.IsMac)
                {
                    ret = CoherentUI_NativePINVOKE_iOS.ViewInfo_SupportClickThrough_get(swigCPtr);
                }
                else
                {
                    ret = CoherentUI_NativePINVOKE_Android.ViewInfo_SupportClickThrough_get(swigCPtr);
                }
                return ret;
            }
            set
            {
                if (PlatformDetector.IsMac)
                {
                    CoherentUI_NativePINVOKE_iOS.ViewInfo_SupportClickThrough_set(swigCPtr, value);
                }
                else
                {
                    CoherentUI_NativePINVOKE_Android.ViewInfo_SupportClickThrough_set(swigCPtr, value);
                }
            }
        }

        public bool IsTransparent
        {
            get
            {
                bool ret;
                if (PlatformDetector.IsMac)
                {
                    ret = CoherentUI_NativePINVOKE_iOS.ViewInfo_IsTransparent_get(swigCPtr);
                }
                else
                {
                    ret = CoherentUI_NativePINVOKE_Android.ViewInfo_IsTransparent_get(swigCPtr);
                }
                return ret;
            }
            set
            {
                if (PlatformDetector.IsMac)
                {
                    CoherentUI_NativePINVOKE_iOS.ViewInfo_IsTransparent_set(swigCPtr, value);
                }
                else
                {
                    CoherentUI_NativePINVOKE_Android.ViewInfo_IsTransparent_set(swigCPtr, value);
                }
            }
        }

        public bool ScaleToFit
        {
            get
            {
                bool ret;
                if (PlatformDetector.IsMac)
                {
                    ret = CoherentUI_NativePINVOKE_iOS.ViewInfo_ScaleToFit_get(swigCPtr);
                }
                else
                {
                    ret = CoherentUI_NativePINVOKE_Android.ViewInfo_ScaleToFit_get(swigCPtr);
                }
                return ret;
            }
            set
            {
                if (PlatformDetector.IsMac)
                {
                    CoherentUI_NativePINVOKE_iOS.ViewInfo_ScaleToFit_set(swigCPtr, value);
                }
                else
                {
                    CoherentUI_NativePINVOKE_Android.ViewInfo_ScaleToFit_set(swigCPtr, value);
                }
            }
        }

        public bool EnableWebGLSupport
        {
            get
            {
                bool ret;
                if (PlatformDetector.IsMac)
                {
                    ret = CoherentUI_NativePINVOKE_iOS.ViewInfo_EnableWebGLSupport_get(swigCPtr);
                }
                else
                {
                    ret = CoherentUI_NativePINVOKE_Android.ViewInfo_EnableWebGLSupport_get(swigCPtr);
                }
                return ret;
            }
            set
            {
                if (PlatformDetector.IsMac)
                {
                    CoherentUI_NativePINVOKE_iOS.ViewInfo_EnableWebGLSupport_set(swigCPtr, value);
                }
                else
                {
                    CoherentUI_NativePINVOKE_Android.ViewInfo_EnableWebGLSupport_set(swigCPtr, value);
                }
            }
        }

        /// <summary>
        /// Returns a zero handle for null, so passing a null ViewInfo to the View constructor hands
        /// a null pointer to the native factory instead of this method throwing.
        /// </summary>
        internal static HandleRef getCPtr(ViewInfo obj)
        {
            return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
        }

        /// <summary>
        /// Destructor, frees the memory of the underlying object
        /// </summary>
        ~ViewInfo()
        {
            // Not reached once Dispose has run, because Dispose suppresses finalization.
            Dispose();
        }

        /// <summary> 
        /// Explicitly free the memory of the underlying object
        /// </summary>
        public virtual void Dispose()
        {
            // The same locked, once-only release as ViewError.Dispose.
            lock (this)
            {
                if (swigCPtr.Handle != IntPtr.Zero)
                {
                    if (swigCMemOwn)
                    {
                        // Cleared before the delete, so a later Dispose never deletes the same
                        // native object again, even if this delete throws.
                        swigCMemOwn = false;
                        if (PlatformDetector.IsMac)
                        {
                            CoherentUI_NativePINVOKE_iOS.delete_ViewInfo(swigCPtr);
                        }
                        else
                        {
                            CoherentUI_NativePINVOKE_Android.delete_ViewInfo(swigCPtr);
                        }
                    }
                    // Zeroed whether owned or not. A View already created from this object holds
                    // its own separate native pointer and is not changed here.
                    swigCPtr = new HandleRef(null, IntPtr.Zero);
                }
                // Finalization is suppressed on every call, so repeated Dispose calls leave the
                // finalizer off.
                GC.SuppressFinalize(this);
            }
        }
    }
}
