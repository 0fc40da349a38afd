/*
 * Builds a new Grasshopper definition out of native components from a JSON list of nodes and
 * connections, and opens it on the active canvas. Input sizes are checked on the calling thread.
 * The rest runs on the UI thread in three passes: resolve and place every node, wire every
 * connection, then attach the document and solve it. The document stays detached until both passes
 * have finished without errors, so any rejected request returns a message and leaves the canvas
 * showing what it showed before. The two private helpers turn connection indexes into parameters
 * for both components and standalone parameters.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.GUI.Canvas;
using RhinoAiMCP.Mcp;

namespace RhinoAiMCP.Tools
{
    /// <summary>
    /// Creates a new Grasshopper definition composed exclusively of native
    /// Grasshopper components, placed on the live canvas with their suggested
    /// values, then connected together.
    /// </summary>
    /// <remarks>
    /// This tool relies on the Grasshopper <see cref="Grasshopper.Kernel.GH_ComponentServer"/>
    /// (accessed through <see cref="Instances.ComponentServer"/>) to resolve
    /// component names by string into proxies and instantiate them. Because
    /// those calls operate on live Grasshopper objects (<see cref="GH_Canvas"/>,
    /// <see cref="GH_Document"/>), every body runs on Rhino's UI thread via
    /// <see cref="RhinoThread.Run{T}"/>. The signature stays async so MCP
    /// transports can await without blocking the calling thread.
    /// </remarks>
    internal static class GhCreateNativeDefinition
    {
        /// <summary>
        /// Generous safety limits aimed at keeping a single call within sane
        /// resource usage without getting in the way of legitimate definitions.
        /// </summary>
        private const int MaxNodes = 50;
        private const int MaxConnections = 100;

        /// <summary>
        /// Creates a new native-only Grasshopper definition on the live canvas.
        /// </summary>
        /// <param name="args">
        /// JSON object with the following shape:
        /// <code>
        /// {
        ///   "name": "Panel + Slider",
        ///   "nodes": [
        ///     { "id": "n1", "component": "Number Slider", "nickname": "R", "x": 100, "y": 100 },
        ///     { "id": "n2", "component": "Panel",         "nickname": "Out", "x": 700, "y": 100 }
        ///   ],
        ///   "connections": [
        ///     { "fromNode": "n1", "fromOutput": 0, "toNode": "n2", "toInput": 0 }
        ///   ]
        /// }
        /// </code>
        /// </param>
        /// <returns>Textual report describing the result of the operation.</returns>
        public static Task<string> CreateNativeDefinition(JObject args)
        {
            // The name only appears in the final report; nothing else in this method uses it.
            string name = McpJsonHelpers.GetString(args, "name") ?? "AI Generated Definition";
            JArray nodesArray = args["nodes"] as JArray;
            JArray connectionsArray = args["connections"] as JArray;

            // These checks run before any UI-thread work, so bad input comes back as an already
            // completed task. A missing 'connections' array is allowed and just means no wires.
            if (nodesArray == null || nodesArray.Count == 0)
            {
                return Task.FromResult("The 'nodes' array is required and cannot be empty.");
            }

            if (nodesArray.Count > MaxNodes)
            {
                return Task.FromResult(
                    $"Too many nodes requested ({nodesArray.Count}). " +
                    $"The limit is {MaxNodes} per definition.");
            }

            if (connectionsArray != null && connectionsArray.Count > MaxConnections)
            {
                return Task.FromResult(
                    $"Too many connections requested ({connectionsArray.Count}). " +
                    $"The limit is {MaxConnections} per definition.");
            }

            // Everything below touches live Grasshopper objects. Any exception that escapes the
            // lambda, for example from a non-numeric 'x' that ToObject cannot convert, faults the
            // returned task instead of producing a text report.
            return RhinoThread.Run(() =>
            {
                GH_Canvas canvas = Instances.ActiveCanvas;
                if (canvas == null)
                {
                    return "No active Grasshopper canvas was found. Open Grasshopper before creating a definition.";
                }

                GH_ComponentServer componentServer = Instances.ComponentServer;
                if (componentServer == null)
                {
                    return "Grasshopper ComponentServer is not available. Make sure Grasshopper has finished loading.";
                }

                // This document stays detached from the DocumentServer and the canvas until every
                // check has passed. An early return simply drops it.
                GH_Document doc = new GH_Document();
                // Ids are compared ignoring case, so "N1" and "n1" count as duplicates, and
                // connections may refer to a node in either case.
                Dictionary<string, IGH_DocumentObject> nodeMap = new Dictionary<string, IGH_DocumentObject>(StringComparer.OrdinalIgnoreCase);
                List<string> missingComponents = new List<string>();

                foreach (JToken nodeToken in nodesArray)
                {
                    string nodeId = (string)nodeToken["id"];
                    string componentName = (string)nodeToken["component"];
                    string nickname = (string)nodeToken["nickname"];
                    // A missing coordinate places the node at 0 on that axis.
                    double x = nodeToken["x"]?.ToObject<double>() ?? 0.0;
                    double y = nodeToken["y"]?.ToObject<double>() ?? 0.0;

                    // One malformed node aborts the whole request at once, unlike unresolved
                    // component names, which are collected.
                    if (string.IsNullOrWhiteSpace(nodeId) || string.IsNullOrWhiteSpace(componentName))
                    {
                        return "Every node requires both an 'id' and a 'component' name.";
                    }

                    if (nodeMap.ContainsKey(nodeId))
                    {
                        return $"Duplicate node id '{nodeId}'. Every node id must be unique within a Grasshopper definition.";
                    }

                    // Takes the first proxy, in ObjectProxies order, that is non-null, not
                    // obsolete, has a description, passes IsNativeProxy, and whose Desc.Name
                    // equals the requested name ignoring case. A nickname or category name will
                    // not match.
                    IGH_ObjectProxy proxy = componentServer.ObjectProxies
                        .Where(candidate => candidate != null)
                        .Where(candidate => !candidate.Obsolete)
                        .Where(candidate => candidate.Desc != null)
                        .Where(GrasshopperToolsHelper.IsNativeProxy)
                        .FirstOrDefault(candidate => string.Equals(candidate.Desc.Name, componentName, StringComparison.OrdinalIgnoreCase));

                    // The loop continues so that every unknown name is reported in one pass. The
                    // unresolved node is never added to nodeMap.
                    if (proxy == null)
                    {
                        // Accumulate every unresolved component so the AI
                        // receives a single, actionable recovery message.
                        missingComponents.Add(componentName);
                        continue;
                    }

                    // EmitObject creates a fresh instance from the proxy Guid. A null result is
                    // reported the same way as an unknown name.
                    IGH_DocumentObject instance = componentServer.EmitObject(proxy.Guid);
                    if (instance == null)
                    {
                        missingComponents.Add(componentName);
                        continue;
                    }

                    // A blank nickname, or an object that is not an IGH_ActiveObject, keeps the
                    // component's default nickname.
                    if (!string.IsNullOrWhiteSpace(nickname) && instance is IGH_ActiveObject activeObject)
                    {
                        activeObject.NickName = nickname;
                    }

                    // Attributes must exist before Pivot can be set on the next line.
                    if (instance.Attributes == null)
                    {
                        instance.CreateAttributes();
                    }

                    // Coordinates are narrowed to float for the canvas position; for example, x =
                    // 100 and y = 250.5 become a pivot of (100f, 250.5f).
                    instance.Attributes.Pivot = new PointF((float)x, (float)y);
                    doc.AddObject(instance, false);
                    // A node is registered only after it has been placed in the document, so
                    // connections can only reference nodes that were actually created.
                    nodeMap[nodeId] = instance;
                }

                if (missingComponents.Count > 0)
                {
                    // Duplicate names are collapsed ignoring case and the first spelling is kept;
                    // for example, "Slidr", "slidr", "Pnl" are reported as "Slidr, Pnl".
                    string unresolved = string.Join(", ", missingComponents
                        .Where(component => !string.IsNullOrWhiteSpace(component))
                        .Distinct(StringComparer.OrdinalIgnoreCase));

                    return $"The following components could not be resolved as native Grasshopper components: {unresolved}. " +
                           "Call gh_list_native_components() and use the exact 'Name' value from that catalog, then try again. " +
                           "No definition was created.";
                }

                List<string> connectionsErrors = new List<string>();
                int connectionsMade = 0;

                if (connectionsArray != null)
                {
                    foreach (JToken connToken in connectionsArray)
                    {
                        string fromNode = (string)connToken["fromNode"];
                        string toNode = (string)connToken["toNode"];
                        // A missing index defaults to 0, the first output or input.
                        int fromOutput = connToken["fromOutput"]?.ToObject<int>() ?? 0;
                        int toInput = connToken["toInput"]?.ToObject<int>() ?? 0;

                        // Each bad connection adds one message and is skipped, so all problems
                        // come back in a single report rather than stopping at the first.
                        if (string.IsNullOrWhiteSpace(fromNode))
                        {
                            connectionsErrors.Add("A connection is missing its 'fromNode' value.");
                            continue;
                        }

                        if (string.IsNullOrWhiteSpace(toNode))
                        {
                            connectionsErrors.Add("A connection is missing its 'toNode' value.");
                            continue;
                        }

                        if (!nodeMap.TryGetValue(fromNode, out IGH_DocumentObject sourceObj))
                        {
                            connectionsErrors.Add($"Unknown source node id '{fromNode}'.");
                            continue;
                        }

                        if (!nodeMap.TryGetValue(toNode, out IGH_DocumentObject targetObj))
                        {
                            connectionsErrors.Add($"Unknown target node id '{toNode}'.");
                            continue;
                        }

                        // Both lookups happen before either null check, so the error reported
                        // first is the source side.
                        IGH_Param sourceParam = GetOutputParam(sourceObj, fromOutput);
                        IGH_Param targetParam = GetInputParam(targetObj, toInput);

                        if (sourceParam == null)
                        {
                            connectionsErrors.Add($"Node '{fromNode}' has no output at index {fromOutput}.");
                            continue;
                        }

                        if (targetParam == null)
                        {
                            connectionsErrors.Add($"Node '{toNode}' has no input at index {toInput}.");
                            continue;
                        }

                        try
                        {
                            // The wire goes onto the detached document. If a later connection
                            // fails, the wires already made are discarded together with the
                            // document.
                            targetParam.AddSource(sourceParam);
                            connectionsMade++;
                        }
                        catch (Exception ex)
                        {
                            // A failure raised by AddSource is recorded per connection, so the
                            // loop goes on to check the remaining ones.
                            connectionsErrors.Add($"Could not connect '{fromNode}' output {fromOutput} " +
                                $"to '{toNode}' input {toInput}: {ex.Message}");
                        }
                    }
                }

                // Any connection error blocks the whole definition, even when other wires
                // succeeded.
                if (connectionsErrors.Count > 0)
                {
                    return
                        "The definition was not created because some connections were invalid:\n" +
                        "- " + string.Join("\n- ", connectionsErrors) + "\n\n" +
                        "Review node ids and input/output indexes, then try again. " +
                        "No definition was added to the Grasshopper canvas.";
                }

                // Order matters here: register the document, show it on the canvas, solve it, then
                // repaint. The runtime message counts below read the state after this solution.
                Instances.DocumentServer.AddDocument(doc);
                canvas.Document = doc;
                doc.NewSolution(false);
                canvas.Refresh();

                var activeObjects = doc.ActiveObjects().ToList();
                // Null entries match neither level, because the null-conditional yields null,
                // which is never equal to Error or Warning.
                int errorCount = activeObjects.Count(activeObject => activeObject?.RuntimeMessageLevel == GH_RuntimeMessageLevel.Error);
                int warningCount = activeObjects.Count(activeObject => activeObject?.RuntimeMessageLevel == GH_RuntimeMessageLevel.Warning);

                var sb = new System.Text.StringBuilder();
                sb.AppendLine("NATIVE GRASSHOPPER DEFINITION CREATED");
                sb.AppendLine($"Requested name: {name}");
                sb.AppendLine($"Nodes created: {nodeMap.Count}");
                sb.AppendLine($"Connections created: {connectionsMade}");
                sb.AppendLine($"Runtime errors: {errorCount}");
                sb.AppendLine($"Runtime warnings: {warningCount}");
                sb.AppendLine();
                sb.AppendLine("This definition was built using only native Grasshopper components (native_only).");
                sb.AppendLine("The definition has not been saved to disk. Save it manually if you want to keep it.");

                // The hint line is added only when the solve produced at least one error or
                // warning.
                if (errorCount > 0 || warningCount > 0)
                {
                    sb.AppendLine();
                    sb.AppendLine("Call gh_get_runtime_messages() to inspect the reported errors or warnings.");
                }

                return sb.ToString();
            });
        }

        /// <summary>
        /// Retrieves the Nth output parameter (or output of an IGH_Param) of a
        /// document object. Returns null when the index is out of range or the
        /// object cannot expose output parameters.
        /// </summary>
        private static IGH_Param GetOutputParam(IGH_DocumentObject docObject, int index)
        {
            // A negative index is rejected here, so the index checks below only need an upper
            // bound.
            if (index < 0)
            {
                return null;
            }

            if (docObject is IGH_Component comp)
            {
                // For example, a component with 2 outputs accepts indexes 0 and 1; index 2 returns
                // null, which becomes a "has no output" error.
                return index < comp.Params.Output.Count ? comp.Params.Output[index] : null;
            }

            if (docObject is IGH_Param param)
            {
                // A standalone parameter acts as its own single output, so only index 0 resolves.
                return index == 0 ? param : null;
            }

            // Any other document object, such as one with no parameters, cannot be wired and
            // returns null.
            return null;
        }

        /// <summary>
        /// Retrieves the Nth input parameter (or input of an IGH_Param) of a
        /// document object. Returns null when the index is out of range or the
        /// object cannot expose input parameters.
        /// </summary>
        private static IGH_Param GetInputParam(IGH_DocumentObject docObject, int index)
        {
            // Mirrors GetOutputParam but uses the component's input list.
            if (index < 0)
            {
                return null;
            }

            if (docObject is IGH_Component comp)
            {
                return index < comp.Params.Input.Count ? comp.Params.Input[index] : null;
            }

            if (docObject is IGH_Param param)
            {
                // A standalone parameter is also its own single input, so one parameter can be
                // wired on both sides through index 0.
                return index == 0 ? param : null;
            }

            return null;
        }
    }
}
