using System;

namespace Coherent.UI.Interop
{
    /// <summary>
    /// Chooses the native library. Darwin systems (macOS and iOS) link the native code into the
    /// app; every other platform loads the Android library.
    /// </summary>
    internal static class PlatformDetector {
        public static readonly bool IsMac = OperatingSystem.IsMacOS() || OperatingSystem.IsIOS();
    }
}
