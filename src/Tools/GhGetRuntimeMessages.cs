/*
 * Collects Grasshopper runtime messages from the active definition, optionally limited to one
 * severity, and formats them as a text report. The severity argument is parsed into a set of
 * levels, and every active object is asked for its messages at each level. Each message becomes
 * one RuntimeMessageEntry, and the entries are then sorted with the most severe first and printed.
 */
using Grasshopper;
using Grasshopper.Kernel;
using Newtonsoft.Json.Linq;
using RhinoAiMCP.Mcp;
using System.Text;

namespace RhinoAiMCP.Tools;

internal static class GhGetRuntimeMessages
{
    public static Task<string> GetRuntimeMessages(JObject args)
    {
        // Read before the lambda is handed to RhinoThread.Run, so only the string is captured.
        string? severity = McpJsonHelpers.GetString(args, "severity");

        return RhinoThread.Run(() =>
        {
            GH_Document doc = GrasshopperToolsHelper.GetActiveDocument();

            if (doc == null)
            {
                return GrasshopperToolsHelper.NoActiveDocumentMessage();
            }

            GH_RuntimeMessageLevel? requestedSeverity = ParseSeverity(severity);

            // An unrecognised severity such as "fatal" parses to null and falls through to
            // scanning all three levels.
            GH_RuntimeMessageLevel[] severitiesToInspect = requestedSeverity.HasValue
                ? new[] { requestedSeverity.Value }
                : new[]
                {
                    GH_RuntimeMessageLevel.Error,
                    GH_RuntimeMessageLevel.Warning,
                    GH_RuntimeMessageLevel.Remark
                };

            List<RuntimeMessageEntry> entries = new List<RuntimeMessageEntry>();

            foreach (IGH_ActiveObject activeObject in doc.ActiveObjects())
            {
                if (activeObject == null)
                {
                    continue;
                }

                foreach (GH_RuntimeMessageLevel level in severitiesToInspect)
                {
                    IList<string> messages = activeObject.RuntimeMessages(level);

                    if (messages == null || messages.Count == 0)
                    {
                        continue;
                    }

                    // Each message yields its own entry, so an object with two warnings appears
                    // twice in the report.
                    foreach (string message in messages)
                    {
                        entries.Add(new RuntimeMessageEntry
                        {
                            Level = level,
                            ObjectName = string.IsNullOrWhiteSpace(activeObject.NickName)
                                ? activeObject.Name
                                : activeObject.NickName,
                            ObjectType = activeObject.GetType().FullName,
                            ObjectId = activeObject.InstanceGuid,
                            Message = message
                        });
                    }
                }
            }

            // The echoed severity is the raw argument, so it is mentioned here even when it was
            // not recognised and all levels were scanned.
            if (entries.Count == 0)
            {
                string requestedText = string.IsNullOrWhiteSpace(severity)
                    ? string.Empty
                    : $" de nivel '{severity}'";

                return $"No se encontraron mensajes runtime{requestedText} " +
                       $"en la definición activa '{doc.DisplayName}'.";
            }

            StringBuilder result = new StringBuilder();

            result.AppendLine("GRASSHOPPER RUNTIME MESSAGES");
            result.AppendLine($"Document: {doc.DisplayName}");
            result.AppendLine($"Messages found: {entries.Count}");
            result.AppendLine();

            // Sorts by GetSeverityOrder descending, so errors come before warnings and remarks;
            // ties are ordered by object name with the default string comparer.
            foreach (RuntimeMessageEntry entry in entries
                .OrderByDescending(entry => GetSeverityOrder(entry.Level))
                .ThenBy(entry => entry.ObjectName))
            {
                result.AppendLine(
                    $"[{entry.Level}] {entry.ObjectName} | " +
                    $"Type: {entry.ObjectType} | " +
                    $"ID: {entry.ObjectId}");

                result.AppendLine($"  - {entry.Message}");
                result.AppendLine();
            }

            return result.ToString();
        });
    }

    /// <summary>
    /// Returns null for empty input or for any text outside the listed aliases; matching ignores
    /// surrounding spaces and letter case, so " Warnings " yields Warning.
    /// </summary>
    private static GH_RuntimeMessageLevel? ParseSeverity(string? severity)
    {
        if (string.IsNullOrWhiteSpace(severity))
        {
            return null;
        }

        return severity.Trim().ToLowerInvariant() switch
        {
            "error" or
            "errors" =>
                GH_RuntimeMessageLevel.Error,

            "warning" or
            "warnings" =>
                GH_RuntimeMessageLevel.Warning,

            "remark" or
            "remarks" or
            "info" or
            "information" =>
                GH_RuntimeMessageLevel.Remark,

            _ =>
                null
        };
    }

    /// <summary>
    /// Maps levels to sort weights, with higher meaning more severe; any other level gets 0 and
    /// sorts last.
    /// </summary>
    private static int GetSeverityOrder(GH_RuntimeMessageLevel level)
    {
        return level switch
        {
            GH_RuntimeMessageLevel.Error =>
                3,

            GH_RuntimeMessageLevel.Warning =>
                2,

            GH_RuntimeMessageLevel.Remark =>
                1,

            _ =>
                0
        };
    }

    /// <summary>
    /// Holds one message together with its object's display name, type name and instance id, so
    /// sorting and printing work from these values alone.
    /// </summary>
    private sealed class RuntimeMessageEntry
    {
        public GH_RuntimeMessageLevel Level { get; set; }

        public string ObjectName { get; set; } = string.Empty;

        public string ObjectType { get; set; } = string.Empty;

        public Guid ObjectId { get; set; }

        public string Message { get; set; } = string.Empty;
    }
}
