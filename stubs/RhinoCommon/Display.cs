// Stand-in for Rhino 8's RhinoCommon (the host program): views. There is no renderer, so a capture is blank.
using System;
using System.Drawing;
using Rhino.Geometry;

namespace Rhino.Display
{
    public class RhinoView
    {
        static RhinoView()
        {
            // System.Drawing.Common 6 draws on Linux and macOS only with this switch set.
            AppContext.SetSwitch("System.Drawing.EnableUnixSupport", true);
        }

        internal RhinoView() { }

        public RhinoViewport ActiveViewport { get; } = new RhinoViewport();

        /// <summary>A blank bitmap of the given size.</summary>
        public Bitmap CaptureToBitmap(Size size) => new Bitmap(size.Width, size.Height);
    }

    public class RhinoViewport
    {
        internal RhinoViewport() { }

        public Point3d CameraTarget { get; private set; }

        /// <summary>Records the box: the camera then looks at its center.</summary>
        public bool ZoomBoundingBox(BoundingBox box)
        {
            CameraTarget = box.Center;
            return box.IsValid;
        }
    }
}
