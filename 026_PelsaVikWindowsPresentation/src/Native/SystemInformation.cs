using System;
using System.Runtime.InteropServices;
using System.Windows;

namespace PelsaVik.WindowsPresentation.Native
{
    /// <summary>
    /// Mouse settings of the Windows session, read from user32.
    /// </summary>
    public static class SystemInformation
    {
        private const int SM_CXDOUBLECLK = 36;
        private const int SM_CYDOUBLECLK = 37;

        [DllImport("user32.dll")]
        private static extern uint GetDoubleClickTime();

        [DllImport("user32.dll")]
        private static extern int GetSystemMetrics(int index);

        /// <summary>
        /// Longest time between two clicks of a double-click.
        /// </summary>
        public static TimeSpan GetDoubleClickInterval() => TimeSpan.FromMilliseconds(GetDoubleClickTime());

        /// <summary>
        /// Width and height of the rectangle the second click of a double-click must fall in.
        /// </summary>
        public static Vector GetDoubleClickSize() => new Vector(GetSystemMetrics(SM_CXDOUBLECLK), GetSystemMetrics(SM_CYDOUBLECLK));
    }
}
