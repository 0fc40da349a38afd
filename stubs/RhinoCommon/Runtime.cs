// Stand-in for Rhino 8's RhinoCommon (the host program): the runtime, and Rhino started inside another program.
using System;
using System.Runtime.InteropServices;

namespace Rhino.Runtime
{
    public static class HostUtils
    {
        public static bool RunningOnWindows => RuntimeInformation.IsOSPlatform(OSPlatform.Windows);
        public static bool RunningOnOSX => RuntimeInformation.IsOSPlatform(OSPlatform.OSX);
    }
}

namespace Rhino.Runtime.InProcess
{
    /// <summary>Creating it starts "Rhino"; disposing it closes Rhino.</summary>
    public sealed class RhinoCore : IDisposable
    {
        public RhinoCore()
        {
            new Eto.Forms.Application(new Rhino.UI.HeadlessPlatform());
            RhinoDoc.Create(null);
        }

        public void Dispose() => RhinoApp.RaiseClosing();
    }
}
