/*
 * Provides two scene tools for the active Rhino document: a full text description produced by
 * SceneContextDescriber, and a filtered object listing.
 */
using Newtonsoft.Json.Linq;
using Rhino;
using RhinoAiMCP.Internal;
using RhinoAiMCP.Mcp;
using System.Text;

namespace RhinoAiMCP.Tools;

internal static class SceneTools
{
    public static Task<string> GetScene(JObject args)
    {
        return RhinoThread.Run(() =>
        {
            RhinoDoc? doc = RhinoDoc.ActiveDoc;
            if (doc == null)
            {
                return "No hay documento activo.";
            }

            return new SceneContextDescriber().GetSceneContextAsText(doc);
        });
    }

    public static Task<string> ListObjects(JObject args)
    {
        // Both filters are read before the work is handed to RhinoThread.Run; either may be empty,
        // which disables it.
        string? layer = McpJsonHelpers.GetString(args, "layerPath");
        string? geometryType = McpJsonHelpers.GetString(args, "typeFilter");

        return RhinoThread.Run(() =>
        {
            RhinoDoc? doc = RhinoDoc.ActiveDoc;
            if (doc == null)
            {
                return "No hay documento activo.";
            }

            IEnumerable<Rhino.DocObjects.RhinoObject> objects = doc.Objects.AsEnumerable()
                .Where(o => o != null);

            if (!string.IsNullOrWhiteSpace(layer))
            {
                // A name that FindName cannot resolve ends the call with a message instead of
                // returning an empty list.
                var foundLayer = doc.Layers.FindName(layer);
                if (foundLayer == null)
                {
                    return $"No se encontró la capa '{layer}'.";
                }

                objects = objects.Where(o => o.Attributes.LayerIndex == foundLayer.Index);
            }

            if (!string.IsNullOrWhiteSpace(geometryType))
            {
                // Matches against the runtime class name of the geometry, ignoring case, so
                // "curve" would select both NurbsCurve and PolylineCurve objects.
                objects = objects.Where(o =>
                    o.Geometry.GetType().Name.IndexOf(geometryType, StringComparison.OrdinalIgnoreCase) >= 0);
            }

            // The filters are applied lazily and run once here, when the list is materialised.
            var filtered = objects.ToList();
            if (filtered.Count == 0)
            {
                return "No se encontraron objetos con esos filtros.";
            }

            var sb = new StringBuilder($"Objetos encontrados: {filtered.Count}\n");

            foreach (var o in filtered)
            {
                // Passing true requests an accurate rather than an estimated bounding box.
                var bbox = o.Geometry.GetBoundingBox(true);
                sb.AppendLine(
                    $"- ID: {o.Id} | Tipo: {o.Geometry.GetType().Name} | " +
                    $"Capa: {doc.Layers[o.Attributes.LayerIndex].Name} | " +
                    $"BBox: {bbox.Min} -> {bbox.Max}");
            }

            return sb.ToString();
        });
    }
}
