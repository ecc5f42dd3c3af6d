/*
 * Plain value types whose field order and types follow the Win32 RECT and WINDOWINFO structures;
 * C# structs default to sequential layout.
 */
using System;
using EnvDTE80;

namespace ObraTor.AutoCode.UI
{
    [Serializable]
    public struct RECT
    {
        public int Left;
        public int Top;
        public int Right;
        public int Bottom;
    }

    public struct WINDOWINFO
    {
        /// <summary>
        /// By Win32 convention, this holds the structure's size in bytes before a native call fills
        /// the rest.
        /// </summary>
        public uint cbSize;
        public RECT rcWindow;
        public RECT rcClient;
        public uint dwStyle;
        public uint dwExStyle;
        public uint dwWindowStatus;
        public uint cxWindowBorders;
        public uint cyWindowBorders;
        public ushort atomWindowType;
        public ushort wCreatorVersion;
    }
}
