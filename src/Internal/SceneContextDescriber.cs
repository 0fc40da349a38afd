/*
 * Turns the Rhino document's geometry objects into a Markdown manifest. GetSceneContextAsText
 * drops objects without geometry, pairs each with its layer and display name, sorts them, then
 * writes one heading per layer and hands each object to AppendObjectManifest. AppendObjectManifest
 * picks a type-specific sentence through GetGeometryDescription and its Describe helpers.
 * Coordinates and lengths go through FormatPoint and FormatNumber, so numbers are two-decimal and
 * culture-independent.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Runtime.Versioning;
using System.Text;
using Rhino;
using Rhino.DocObjects;
using Rhino.Geometry;

namespace RhinoAiMCP.Internal;

public class SceneContextDescriber
{
    /// <summary>
    /// A null document yields a one-line message instead of a manifest; otherwise the header and
    /// total count are written even when the scene is empty.
    /// </summary>
    public string GetSceneContextAsText(RhinoDoc doc)
    {
        if (doc is null)
        {
            return "No active Rhino document.";
        }

        // Blank names become "(unnamed)" before sorting, and the Id breaks ties between objects
        // with the same layer and name, so the order is stable between calls.
        var objects = doc.Objects
            .Where(obj => obj is not null && obj.Geometry is not null)
            .Select(obj => new SceneObjectInfo
            {
                Object = obj,
                Geometry = obj.Geometry,
                LayerName = GetLayerName(doc, obj),
                ObjectName = string.IsNullOrWhiteSpace(obj.Attributes.Name)
                    ? "(unnamed)"
                    : obj.Attributes.Name
            })
            .OrderBy(item => item.LayerName, StringComparer.OrdinalIgnoreCase)
            .ThenBy(item => item.ObjectName, StringComparer.OrdinalIgnoreCase)
            .ThenBy(item => item.Object!.Id)
            .ToList();

        var sb = new StringBuilder();

        sb.AppendLine("# Rhino Scene Manifest");
        sb.AppendLine();
        sb.AppendLine($"- Total objects: {objects.Count}");
        sb.AppendLine($"- World origin: {FormatPoint(Point3d.Origin)}");
        sb.AppendLine();

        if (objects.Count == 0)
        {
            sb.AppendLine("The scene contains no geometry objects.");
            return sb.ToString();
        }

        // GroupBy keeps groups in the order their keys first appear, so the sorted list yields
        // layers alphabetically with objects still sorted inside each; since the comparer ignores
        // case, "Walls" and "walls" share one heading.
        foreach (var layerGroup in objects.GroupBy(
            item => item.LayerName,
            StringComparer.OrdinalIgnoreCase))
        {
            sb.AppendLine($"## Layer: `{layerGroup.Key}`");
            sb.AppendLine();

            foreach (var item in layerGroup)
            {
                AppendObjectManifest(sb, item.Object!, item.Geometry!);
            }
        }

        return sb.ToString();
    }

    private static void AppendObjectManifest(
        StringBuilder sb,
        RhinoObject obj,
        GeometryBase geometry)
    {
        // The accurate flag asks for a tight box rather than a quick estimate; an invalid box
        // replaces the three box lines with a single "Invalid" line.
        var bbox = geometry.GetBoundingBox(accurate: true);

        var objectName = string.IsNullOrWhiteSpace(obj.Attributes.Name)
            ? "(unnamed)"
            : obj.Attributes.Name;

        // GetGroupList can return null, so both null and an empty array print "No group"; only the
        // count is reported, not group names.
        var groupIndices = obj.Attributes.GetGroupList();
        var groups = groupIndices is null || groupIndices.Length == 0
            ? "No group"
            : $"{groupIndices.Length} group(s)";

        sb.AppendLine($"- {geometry.GetType().Name} named `{objectName}`");
        sb.AppendLine($"  - Id: `{obj.Id}`");
        sb.AppendLine($"  - Groups: {groups}");
        sb.AppendLine($"  - Description: {GetGeometryDescription(geometry)}");

        if (bbox.IsValid)
        {
            sb.AppendLine($"  - World bounding box: Min {FormatPoint(bbox.Min)}, " +
                          $"Max {FormatPoint(bbox.Max)}");

            sb.AppendLine(
                $"  - World center / offset from (0,0,0): {FormatPoint(bbox.Center)}");

            // Diagonal is Max minus Min, so Min (0,0,0) and Max (10,5,2) print size (10.00, 5.00,
            // 2.00), and the center line above shows (5.00, 2.50, 1.00).
            sb.AppendLine(
                $"  - Bounding box size: " +
                $"({FormatNumber(bbox.Diagonal.X)}, " +
                $"{FormatNumber(bbox.Diagonal.Y)}, " +
                $"{FormatNumber(bbox.Diagonal.Z)})");
        }
        else
        {
            sb.AppendLine("  - World bounding box: Invalid");
        }

        sb.AppendLine();
    }

    private static string GetLayerName(RhinoDoc doc, RhinoObject obj)
    {
        var layerIndex = obj.Attributes.LayerIndex;

        // The range check means the layer table is only indexed with a valid position; anything
        // else is listed under "Unknown layer".
        if (layerIndex < 0 || layerIndex >= doc.Layers.Count)
        {
            return "Unknown layer";
        }

        var layer = doc.Layers[layerIndex];

        if (layer is null)
        {
            return "Unknown layer";
        }

        // The full path, which includes parent layers, keeps nested layers with the same short
        // name apart; the bare name is used when the path is blank.
        return string.IsNullOrWhiteSpace(layer.FullPath)
            ? layer.Name
            : layer.FullPath;
    }

    /// <summary>
    /// The first matching test wins. Extrusion is tested before Surface because an Extrusion is
    /// also a Surface and would otherwise get the domain text.
    /// </summary>
    private static string GetGeometryDescription(GeometryBase geometry)
    {
        if (geometry is Extrusion extrusion)
        {
            return DescribeExtrusion(extrusion);
        }

        if (geometry is Brep brep)
        {
            return DescribeBrep(brep);
        }

        if (geometry is Surface surface)
        {
            return DescribeSurface(surface);
        }

        if (geometry is Curve curve)
        {
            return DescribeCurve(curve);
        }

        if (geometry is Mesh mesh)
        {
            return $"A mesh with {mesh.Vertices.Count} vertices and {mesh.Faces.Count} faces.";
        }

        if (geometry is Point point)
        {
            return $"A point at {FormatPoint(point.Location)}.";
        }

        if (geometry is PointCloud pointCloud)
        {
            return $"A point cloud with {pointCloud.Count} points.";
        }

        return $"A geometry object of type {geometry.GetType().Name}.";
    }

    private static string DescribeExtrusion(Extrusion extrusion)
    {
        // Takes the first profile at the start of the path; a null result falls back to a generic
        // phrase.
        var profile = extrusion.Profile3d(0, 0);

        var profileDescription = profile is not null
            ? DescribeCurve(profile)
            : "an unknown base profile";

        var pathLength = extrusion.PathLineCurve()?.Line.Length ?? 0;

        return $"An extrusion of {profileDescription}, " +
               $"with path length approximately {FormatNumber(pathLength)} units.";
    }

    /// <summary>
    /// The "from" and "to" points are the corners of the curve's bounding box, not its start and
    /// end, and are left out when the box is invalid.
    /// </summary>
    private static string DescribeCurve(Curve curve)
    {
        var length = curve.GetLength();
        var bounds = curve.GetBoundingBox(accurate: true);
        
        if (!bounds.IsValid)
        {
            return $"A {curve.GetType().Name} approximately {FormatNumber(length)} units long.";
        }
        
        return $"A {curve.GetType().Name} approximately {FormatNumber(length)} units long, " +
               $"from {FormatPoint(bounds.Min)} to {FormatPoint(bounds.Max)}.";
    }

    private static string DescribeBrep(Brep brep)
    {
        return $"A Brep solid with {brep.Faces.Count} face(s).";
    }

    private static string DescribeSurface(Surface surface)
    {
        return $"A surface with domain U {surface.Domain(0)} and V {surface.Domain(1)}.";
    }

    private static string FormatPoint(Point3d point)
    {
        return $"({FormatNumber(point.X)}, {FormatNumber(point.Y)}, {FormatNumber(point.Z)})";
    }

    /// <summary>
    /// F2 with the invariant culture always gives two decimals and a period: 3.14159 becomes "3.14"
    /// and 1234.5 becomes "1234.50".
    /// </summary>
    private static string FormatNumber(double value)
    {
        return value.ToString("F2", CultureInfo.InvariantCulture);
    }

    private sealed class SceneObjectInfo
    {
        public RhinoObject? Object { get; init; }
        public GeometryBase? Geometry { get; init; }
        public string? LayerName { get; init; }
        public string? ObjectName { get; init; }
    }
}
