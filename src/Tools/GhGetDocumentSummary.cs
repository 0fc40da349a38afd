/*
 * Builds a plain-text report on the Grasshopper definition shown on the active canvas, or returns
 * a fixed message when there is none. The document's objects are read once and split by type into
 * components, parameters and groups. Those lists feed both the count section and the named
 * listings. The args object is not read.
 */
using Grasshopper;
using Grasshopper.Kernel.Special;
using Newtonsoft.Json.Linq;
using RhinoAiMCP.Mcp;
using Grasshopper.Kernel;
using System.Text;

namespace RhinoAiMCP.Tools;

internal static class GhGetDocumentSummary
{
    public static Task<string> GetDocumentSummary(JObject args)
    {
        return RhinoThread.Run(() =>
        {
            GH_Document doc = GrasshopperToolsHelper.GetActiveDocument();

            if (doc == null)
            {
                return GrasshopperToolsHelper.NoActiveDocumentMessage();
            }

            // Null entries are dropped here so the type filters and loops below never see them.
            List<IGH_DocumentObject> objects = doc.Objects
                .Where(obj => obj != null)
                .ToList();

            List<IGH_Component> components = objects
                .OfType<IGH_Component>()
                .ToList();

            // Only parameters found directly among the document's objects are counted.
            List<IGH_Param> parameters = objects
                .OfType<IGH_Param>()
                .ToList();

            List<GH_Group> groups = objects
                .OfType<GH_Group>()
                .ToList();

            List<IGH_ActiveObject> activeObjects = doc.ActiveObjects().ToList();
            // Counts objects rather than messages, using each object's single reported level: an
            // object with three warnings adds one, and an object reporting Error adds nothing to
            // the warning total.
            int warningCount = activeObjects.Count(activeObject =>
                activeObject.RuntimeMessageLevel == GH_RuntimeMessageLevel.Warning);
            int errorCount = activeObjects.Count(activeObject =>
                activeObject.RuntimeMessageLevel == GH_RuntimeMessageLevel.Error);

            // Adds up the sources of every component input, so wires into standalone parameters
            // are not counted; for example, two inputs fed by two wires and by one wire give 3.
            int connectionCount = components.Sum(component =>
                component.Params.Input.Sum(input => input.Sources.Count));

            StringBuilder result = new StringBuilder();

            result.AppendLine("GRASSHOPPER DOCUMENT SUMMARY");
            result.AppendLine($"Name: {doc.DisplayName}");
            result.AppendLine(
                $"File: {(doc.IsFilePathDefined ? doc.FilePath : "Unsaved definition")}");
            result.AppendLine($"Document ID: {doc.DocumentID}");
            result.AppendLine($"Modified: {doc.IsModified}");
            result.AppendLine($"Enabled: {doc.Enabled}");
            result.AppendLine($"Solution state: {doc.SolutionState}");
            result.AppendLine(
                $"Last solution time: {doc.SolutionSpan.TotalMilliseconds:F0} ms");

            result.AppendLine();
            result.AppendLine("CANVAS COUNTS");
            // Taken from the document itself, so it can differ from the null-filtered list used
            // for the other counts.
            result.AppendLine($"Top-level objects: {doc.ObjectCount}");
            result.AppendLine($"Components: {components.Count}");
            result.AppendLine($"Parameters: {parameters.Count}");
            result.AppendLine($"Groups: {groups.Count}");
            result.AppendLine($"Connections: {connectionCount}");
            result.AppendLine($"Selected objects: {doc.SelectedCount}");
            result.AppendLine($"Warnings: {warningCount}");
            result.AppendLine($"Errors: {errorCount}");

            result.AppendLine();

            if (groups.Count > 0)
            {
                result.AppendLine("GROUPS");

                foreach (GH_Group group in groups)
                {
                    // The NickName is shown when it has visible text; otherwise the Name is used.
                    string name = string.IsNullOrWhiteSpace(group.NickName)
                        ? group.Name
                        : group.NickName;

                    result.AppendLine($"- {name} | ID: {group.InstanceGuid}");
                }

                result.AppendLine();
            }

            if (components.Count > 0)
            {
                result.AppendLine("COMPONENTS");

                // Only the first 100 components in document order are listed; with 130 components,
                // the rest are reported as "30 additional components omitted".
                const int maxComponents = 100;

                foreach (IGH_Component component in components.Take(maxComponents))
                {
                    string name = string.IsNullOrWhiteSpace(component.NickName)
                        ? component.Name
                        : component.NickName;

                    result.AppendLine(
                        $"- {name} | Type: {component.GetType().FullName} | " +
                        $"Inputs: {component.Params.Input.Count} | " +
                        $"Outputs: {component.Params.Output.Count} | " +
                        $"ID: {component.InstanceGuid}");
                }

                if (components.Count > maxComponents)
                {
                    result.AppendLine(
                        $"- ... {components.Count - maxComponents} additional components omitted. " +
                        "Use a future component-search tool to inspect specific components.");
                }
            }

            return result.ToString();
        });
    }
}
