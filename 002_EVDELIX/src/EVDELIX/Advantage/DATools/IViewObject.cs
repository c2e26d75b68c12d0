using System;
using System.Drawing;
using System.Runtime.InteropServices;

namespace EVDELIX.Advantage.DATools
{
    /// <summary>
    /// The COM IViewObject interface, with the one member drawHTMLImage calls.
    /// </summary>
    [ComImport, Guid("0000010d-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IViewObject
    {
        void Draw(uint dwDrawAspect, int lindex, IntPtr pvAspect, IntPtr ptd, IntPtr hdcTargetDev, IntPtr hdcDraw,
                  ref Rectangle lprcBounds, ref Rectangle lprcWBounds, IntPtr pfnContinue, uint dwContinue);
    }
}
