/*
 * Declares the native functions the view wrapper calls on Android, as flat C exports: constructors
 * and destructors for views, view settings and view errors, one function for each view operation,
 * and a getter and setter for each settings and error field. After creation each object is passed
 * back as a HandleRef, which pairs the native pointer with its managed wrapper and keeps that
 * wrapper from being collected until the call returns. Enum values cross as their int values, and
 * handlers cross as a function pointer plus an id.
 */
using Coherent.UI.Binding;
using System;
using System.Runtime.InteropServices;

namespace Coherent.UI.Interop
{
    /// <summary>
    /// Native entry points of the Android library. Bools cross as int, strings returned by native
    /// code are freed by the marshaller.
    /// </summary>
    internal static class CoherentUI_NativePINVOKE_Android {
        /// <summary>
        /// The runtime adds the platform's prefix and suffix to this bare name, so on Android it
        /// loads libCoherentUI_Native.so.
        /// </summary>
        private const string Lib = "CoherentUI_Native";

        /// <summary>
        /// Returns the raw pointer to a new native view built from the settings object and loaded
        /// with the given path; that pointer, wrapped in a HandleRef, is what every View_ function
        /// and delete_View take.
        /// </summary>
        [DllImport(Lib)] public static extern IntPtr new_View(HandleRef info, string path);
        [DllImport(Lib)] public static extern void delete_View(HandleRef jarg1);
        [DllImport(Lib)] public static extern void View_Destroy(HandleRef jarg1);
        [DllImport(Lib)] public static extern uint View_GetWidth(HandleRef jarg1);
        [DllImport(Lib)] public static extern uint View_GetHeight(HandleRef jarg1);
        [DllImport(Lib)] public static extern void View_SetShow(HandleRef jarg1, bool show);
        [DllImport(Lib)] public static extern bool View_IsShowing(HandleRef jarg1);
        /// <summary>
        /// Positions and sizes are unsigned, so a negative value cannot be expressed at this
        /// boundary.
        /// </summary>
        [DllImport(Lib)] public static extern void View_Move(HandleRef jarg1, uint x, uint y);
        [DllImport(Lib)] public static extern void View_Resize(HandleRef jarg1, uint width, uint height);
        [DllImport(Lib)] public static extern bool View_IsTransparent(HandleRef jarg1);
        [DllImport(Lib)] public static extern bool View_SupportsClickThrough(HandleRef jarg1);
        [DllImport(Lib)] public static extern void View_Load(HandleRef jarg1, string path);
        [DllImport(Lib)] public static extern void View_Reload(HandleRef jarg1, bool ignoreCache);
        [DllImport(Lib)] public static extern bool View_HasLoadedEverything(HandleRef jarg1);
        /// <summary>
        /// Without an EntryPoint, DllImport binds each function by its method name, so this
        /// spelling must match the exported native symbol exactly.
        /// </summary>
        [DllImport(Lib)] public static extern string View_GetCurentViewPath(HandleRef jarg1);
        [DllImport(Lib)] public static extern string View_GetLastRequestedPath(HandleRef jarg1);
        [DllImport(Lib)] public static extern string View_GetLastLoadedPath(HandleRef jarg1);
        [DllImport(Lib)] public static extern string View_GetLastFailedPath(HandleRef jarg1);
        [DllImport(Lib)] public static extern uint View_GetId(HandleRef jarg1);
        [DllImport(Lib)] public static extern void View_ExecuteScript(HandleRef jarg1, string script);
        [DllImport(Lib)] public static extern void View_InterceptURLRequests(HandleRef jarg1, bool intercept);
        [DllImport(Lib)] public static extern void View_GoBack(HandleRef jarg1);
        [DllImport(Lib)] public static extern void View_GoForward(HandleRef jarg1);
        /// <summary>
        /// The state is the ViewInputState value as an int, for example TakeAll 0, TakeNone 1 and
        /// Transparent 2; the getter returns the int for the wrapper to cast back.
        /// </summary>
        [DllImport(Lib)] public static extern void View_SetInputState(HandleRef jarg1, int state);
        [DllImport(Lib)] public static extern int View_GetInputState(HandleRef jarg1);
        [DllImport(Lib)] public static extern void View_TriggerEvent(HandleRef jarg1, string name);
        /// <summary>
        /// Native code keeps the marshalled function pointer and later calls it with this id;
        /// Binder holds its one thunk in a static field so the delegate outlives that use, and the
        /// id picks the handler in Binder's table.
        /// </summary>
        [DllImport(Lib)] public static extern void View_BindCallInternal(HandleRef jarg1, string name, ManagedCallbackAOT handler, int id);
        /// <summary>
        /// Events use the same thunk and the same id sequence as bound calls, so an id names
        /// exactly one handler across both kinds.
        /// </summary>
        [DllImport(Lib)] public static extern void View_RegisterForEventInternal(HandleRef jarg1, string name, ManagedCallbackAOT handler, int id);
        /// <summary>
        /// Returns a pointer to the view's native binder, which DotNetBinder wraps together with a
        /// flag saying whether it owns that memory.
        /// </summary>
        [DllImport(Lib)] public static extern IntPtr View_GetBinder(HandleRef jarg1);
        [DllImport(Lib)] public static extern void View_DispatchKeyEventInternal(HandleRef jarg1, int state, int character);

        [DllImport(Lib)] public static extern IntPtr new_ViewError();
        [DllImport(Lib)] public static extern void delete_ViewError(HandleRef jarg1);
        /// <summary>
        /// ErrorCode crosses as the int value of ViewErrorType: Unknown 0, LoadFailed 1.
        /// </summary>
        [DllImport(Lib)] public static extern int ViewError_ErrorCode_get(HandleRef jarg1);
        [DllImport(Lib)] public static extern void ViewError_ErrorCode_set(HandleRef jarg1, int value);
        [DllImport(Lib)] public static extern string ViewError_Error_get(HandleRef jarg1);
        [DllImport(Lib)] public static extern void ViewError_Error_set(HandleRef jarg1, string value);

        /// <summary>
        /// A settings object is filled field by field through the accessors below and then handed
        /// to new_View as a HandleRef.
        /// </summary>
        [DllImport(Lib)] public static extern IntPtr new_ViewInfo();
        [DllImport(Lib)] public static extern void delete_ViewInfo(HandleRef jarg1);
        [DllImport(Lib)] public static extern bool ViewInfo_ShowImmediately_get(HandleRef jarg1);
        [DllImport(Lib)] public static extern void ViewInfo_ShowImmediately_set(HandleRef jarg1, bool value);
        [DllImport(Lib)] public static extern int ViewInfo_InitialInputState_get(HandleRef jarg1);
        [DllImport(Lib)] public static extern void ViewInfo_InitialInputState_set(HandleRef jarg1, int value);
        [DllImport(Lib)] public static extern uint ViewInfo_Width_get(HandleRef jarg1);
        [DllImport(Lib)] public static extern void ViewInfo_Width_set(HandleRef jarg1, int value);
        [DllImport(Lib)] public static extern uint ViewInfo_Height_get(HandleRef jarg1);
        [DllImport(Lib)] public static extern void ViewInfo_Height_set(HandleRef jarg1, int value);
        [DllImport(Lib)] public static extern uint ViewInfo_X_get(HandleRef jarg1);
        [DllImport(Lib)] public static extern void ViewInfo_X_set(HandleRef jarg1, int value);
        [DllImport(Lib)] public static extern uint ViewInfo_Y_get(HandleRef jarg1);
        [DllImport(Lib)] public static extern void ViewInfo_Y_set(HandleRef jarg1, int value);
        [DllImport(Lib)] public static extern bool ViewInfo_SupportClickThrough_get(HandleRef jarg1);
        [DllImport(Lib)] public static extern void ViewInfo_SupportClickThrough_set(HandleRef jarg1, bool value);
        [DllImport(Lib)] public static extern bool ViewInfo_IsTransparent_get(HandleRef jarg1);
        [DllImport(Lib)] public static extern void ViewInfo_IsTransparent_set(HandleRef jarg1, bool value);
        [DllImport(Lib)] public static extern bool ViewInfo_ScaleToFit_get(HandleRef jarg1);
        [DllImport(Lib)] public static extern void ViewInfo_ScaleToFit_set(HandleRef jarg1, bool value);
        [DllImport(Lib)] public static extern bool ViewInfo_EnableWebGLSupport_get(HandleRef jarg1);
        [DllImport(Lib)] public static extern void ViewInfo_EnableWebGLSupport_set(HandleRef jarg1, bool value);
    }
}
