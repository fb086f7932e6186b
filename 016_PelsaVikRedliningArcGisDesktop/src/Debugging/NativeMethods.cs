/*
 * Declares a P/Invoke to oleaut32 LoadTypeLib, which loads a COM type library and returns an int
 * HRESULT, plus named HRESULT values for checking results.
 */
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

namespace PelsaVik.Redlining.ArcGisDesktop.Debugging {
    enum HRESULT : long {
        S_FALSE = 0x0001,
        S_OK = 0x0000,
        E_INVALIDARG = 0x80070057,
        E_OUTOFMEMORY = 0x8007000E
    }

    static class NativeMethods {
        [DllImport("oleaut32.dll", EntryPoint = "LoadTypeLib", ExactSpelling = true, CharSet = CharSet.Unicode)]
        internal static extern int LoadTypeLib(string fileName, out ITypeLib typeLib);
    }
}
