namespace K3ServiceToolControler
{
    using System;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Win32's COPYDATASTRUCT, the lParam of WM_COPYDATA.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct CopyDataStruct
    {
        public IntPtr dwData;
        public int cbData;
        [MarshalAs(UnmanagedType.LPStr)]
        public string lpData;
    }
}
