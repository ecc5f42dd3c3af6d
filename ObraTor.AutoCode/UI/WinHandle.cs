/*
 * Wraps an integer window handle as an IWin32Window, so a native handle can act as the owner of
 * Windows Forms windows.
 */
using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace ObraTor.AutoCode.UI
{
	[ComVisible(false)]
    public class WinHandle : IWin32Window
    {
        /// <summary>
        /// Stored as an int, and the Handle property wraps it in a new IntPtr on every call.
        /// </summary>
        private int _handle;

        public WinHandle(int handle)
        {
            _handle = handle;
        }

        public IntPtr Handle
        {
            get
            {
                return new IntPtr(_handle);
            }
        }
    }
}
