/*
 * Provides two viewport tools that work on the active Rhino view through RhinoThread.Run. One
 * captures the view as PNG bytes, and the other frames one object found by its GUID and then
 * redraws. A capture problem throws, while zoom problems come back as message strings.
 */
using Newtonsoft.Json.Linq;
using Rhino;
using Rhino.Display;
using Rhino.Geometry;
using RhinoAiMCP.Mcp;
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Threading.Tasks;

namespace RhinoAiMCP.Tools
{
    internal static class ViewportTools
    {
        public static Task<byte[]> GetViewportImagePng(JObject args)
        {
            return RhinoThread.Run(() =>
            {
                RhinoView view = RhinoDoc.ActiveDoc?.Views?.ActiveView;
                if (view == null)
                    throw new InvalidOperationException("No hay una vista activa en Rhino.");

                // The capture size is fixed at 1024×768 whatever the window size. The bitmap and
                // stream are disposed once ToArray has copied the bytes out.
                using var bitmap = view.CaptureToBitmap(new Size(1024, 768));
                using var stream = new MemoryStream();
                bitmap.Save(stream, ImageFormat.Png);
                return stream.ToArray();
            });
        }

        public static Task<string> ZoomToObject(JObject args)
        {
            var objectId = McpJsonHelpers.RequireString(args, "objectId");

            return RhinoThread.Run(() =>
            {
                var doc = RhinoDoc.ActiveDoc;
                if (doc == null) return "No hay documento activo.";

                if (!Guid.TryParse(objectId, out var guid))
                    return "❌ objectId no es un GUID válido.";

                var rhinoObject = doc.Objects.Find(guid);
                if (rhinoObject == null)
                    return "❌ No se encontró ningún objeto con ese ID.";

                // GetBoundingBox(true) asks for an accurate box rather than a quick estimate, so
                // the zoom fits the geometry tightly.
                BoundingBox bbox = rhinoObject.Geometry.GetBoundingBox(true);
                var vp = doc.Views.ActiveView.ActiveViewport;
                vp.ZoomBoundingBox(bbox);
                doc.Views.Redraw();

                return "✅ Vista centrada en el objeto.";
            });
        }
    }
}
