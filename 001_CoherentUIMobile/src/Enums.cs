namespace Coherent.UI.Mobile
{
    /// <summary>
    /// Which input the view takes. Passed to native code as int.
    /// </summary>
    public enum ViewInputState {
        TakeAll = 0,
        TakeNone = 1,
        Transparent = 2
    }

    /// <summary>
    /// Kind of a view error. Passed to native code as int.
    /// </summary>
    public enum ViewErrorType {
        Unknown = 0,
        LoadFailed = 1
    }

    /// <summary>
    /// Kind of a script call error.
    /// </summary>
    public enum ScriptCallErrorType {
        NoSuchMethod = 0,
        WrongParameters = 1
    }
}
