/*
 * Holds the fixed catalogue of MCP tools, each pairing a name with a description, a JSON input
 * schema and an async handler. Build runs once when the class is first used and fills a name-keyed
 * dictionary. All serves the tool listing, and TryGet resolves a requested name to its definition
 * for dispatch. Every handler forwards the raw arguments to a static method on a tool class and
 * wraps the result. Most results are wrapped as text; the viewport capture is wrapped as a PNG
 * image. Schemas are anonymous objects shaped like JSON Schema.
 */
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using RhinoAiMCP.Tools;

namespace RhinoAiMCP.Mcp;

internal static class McpToolRegistry
{
    /// <summary>
    /// Set by the static initializer, so the dictionary exists before any caller reads it and is
    /// never rebuilt; Build is the only code here that writes to it.
    /// </summary>
    private static readonly Dictionary<string, McpToolDefinition> Tools = Build();

    public static IEnumerable<McpToolDefinition> All => Tools.Values;

    /// <summary>
    /// Lookup uses the dictionary's default comparer, so names must match exactly, including case.
    /// An unknown name returns false with definition left at its default, and a null name throws
    /// ArgumentNullException.
    /// </summary>
    public static bool TryGet(string name, out McpToolDefinition definition)
        => Tools.TryGetValue(name, out definition);

    private static Dictionary<string, McpToolDefinition> Build()
    {
        var map = new Dictionary<string, McpToolDefinition>();
        // Assigning through the indexer means a second registration with the same name replaces
        // the first instead of throwing, so the last entry for a name wins.
        void Register(McpToolDefinition tool) => map[tool.Name] = tool;

        // An empty properties object declares a tool with no arguments. The same shape is used by
        // undo, viewport capture, command listing and the Grasshopper summary and dependency
        // tools.
        Register(new McpToolDefinition
        {
            Name = "get_scene",
            Description =
                "Returns a Markdown scene manifest of the active Rhino document, grouped by layer. " +
                "For every object it includes GUID, geometry type, name, group count, descriptive geometry details, " +
                "world bounding box, size, and world center relative to origin (0,0,0). " +
                "Use before complex or destructive operations, after major construction phases, after errors, " +
                "or whenever current scene state is uncertain.",
            InputSchema = new { type = "object", properties = new { } },
            Handler = async args => McpToolResult.Text(await SceneTools.GetScene(args))
        });

        // There is no required list, so both filters are optional and a call with neither is
        // valid; the allowed type names appear only in the description, not as an enum.
        Register(new McpToolDefinition
        {
            Name = "list_objects",
            Description = "Lists objects in the active document, optionally filtered by layer name or geometry type (Curve, Brep, Mesh, Surface, Point).",
            InputSchema = new
            {
                type = "object",
                properties = new
                {
                    layerPath = new { type = "string", description = "Optional layer name to filter by." },
                    typeFilter = new { type = "string", description = "Optional geometry type to filter by." }
                }
            },
            Handler = async args => McpToolResult.Text(await SceneTools.ListObjects(args))
        });

        // Only script is required, and the handler passes the whole argument object to
        // ScriptTools.RhinocerosOperator and returns its text.
        Register(new McpToolDefinition
        {
            Name = "rhinoceros_operator",
            Description =
                "Executes one focused RhinoCommon C# modeling step in the active Rhino document. For simple requests, it may perform one complete atomic operation. " +
                "For complex multi-phase builds, execute exactly one unchecked phase from .rhino-ai/RHINO_BUILD.md per call. Do not create a complete complex model in one script. " +
                "Create a parent layer that includes all the child layers, Create named, layered, traceable geometry and end every script with doc.Views.Redraw(). " +
                "Before destructive actions or uncertain edits, inspect the scene using get_scene().",
            InputSchema = new
            {
                type = "object",
                required = new[] { "script" },
                properties = new
                {
                    script = new { type = "string", description = "A Rhino C# script for geometry creation, modification and scene management." }
                }
            },
            Handler = async args => McpToolResult.Text(await ScriptTools.RhinocerosOperator(args))
        });

        // Uses the same required script schema as rhinoceros_operator, so a script can be checked
        // here first and then sent unchanged for execution.
        Register(new McpToolDefinition
        {
            Name = "validate_script",
            Description = "Validates a Rhino C# script for syntax/compile errors WITHOUT executing it against the document.",
            InputSchema = new
            {
                type = "object",
                required = new[] { "script" },
                properties = new
                {
                    script = new { type = "string", description = "The C# script to validate." }
                }
            },
            Handler = async args => McpToolResult.Text(await ScriptTools.ValidateScript(args))
        });

        // Takes no arguments; what counts as the last operation is decided by HistoryTools, not
        // here.
        Register(new McpToolDefinition
        {
            Name = "undo_last_operation",
            Description = "Reverts the last operation performed on the active Rhino document.",
            InputSchema = new { type = "object", properties = new { } },
            Handler = async args => McpToolResult.Text(await HistoryTools.UndoLastOperation(args))
        });

        // This is the only tool wrapped with McpToolResult.Image. The handler awaits the PNG from
        // ViewportTools and tags it with the image/png MIME type instead of returning text.
        Register(new McpToolDefinition
        {
            Name = "get_viewport_image",
            Description = "Captures the active Rhino viewport as an image, so the AI agent can visually verify the current state of the model.",
            InputSchema = new { type = "object", properties = new { } },
            Handler = async args => McpToolResult.Image(await ViewportTools.GetViewportImagePng(args), "image/png")
        });

        // The GUID is sent as a JSON string because JSON has no GUID type. It is required, so
        // callers must always send it, and parsing the string is left to ViewportTools.
        Register(new McpToolDefinition
        {
            Name = "zoom_to_object",
            Description = "Zooms the active viewport to fit a specific object, given its GUID.",
            InputSchema = new
            {
                type = "object",
                required = new[] { "objectId" },
                properties = new
                {
                    objectId = new { type = "string", description = "The GUID of the object to zoom to." }
                }
            },
            Handler = async args => McpToolResult.Text(await ViewportTools.ZoomToObject(args))
        });

        // Takes no arguments, unlike gh_list_native_components, which accepts a filter.
        Register(new McpToolDefinition
        {
            Name = "get_commands",
            Description = "Lists all available Rhino commands (native and from installed plugins).",
            InputSchema = new { type = "object", properties = new { } },
            Handler = async args => McpToolResult.Text(await CommandTools.GetCommands(args))
        });

        // ---------------------------------------------------------------
        // Grasshopper tools
        // ---------------------------------------------------------------
        Register(new McpToolDefinition
        {
            Name = "gh_get_document_summary",
            Description =
                "Gets a structured summary of the active Grasshopper definition. " +
                "Use this first before any Grasshopper analysis. " +
                "Returns document name, path, components, parameters, groups, connections, " +
                "selection state, solution state, warnings and errors. " +
                "This tool is read-only and does not modify the definition.",
            InputSchema = new { type = "object", properties = new { } },
            Handler = async args => McpToolResult.Text(await GhGetDocumentSummary.GetDocumentSummary(args))
        });

        // Read-only like the summary tool and takes no arguments; it reports on whichever
        // Grasshopper definition is active when called.
        Register(new McpToolDefinition
        {
            Name = "gh_get_document_dependencies",
            Description =
                "Inspects the active Grasshopper definition and reports component assemblies and " +
                "third-party plugin dependencies. " +
                "Use this to determine whether a definition is native_only and portable, or depends " +
                "on external plugins. " +
                "Use before recommending plugins, sharing a definition, or planning a native Grasshopper workflow. " +
                "This tool is read-only and does not modify the definition.",
            InputSchema = new { type = "object", properties = new { } },
            Handler = async args => McpToolResult.Text(await GhGetDocumentDependencies.GetDocumentDependencies(args))
        });

        // The @ prefix lets the reserved word enum be used as a property name, giving the JSON
        // Schema enum keyword that limits severity to the three listed values. Severity is not
        // required, so omitting it asks for every message.
        Register(new McpToolDefinition
        {
            Name = "gh_get_runtime_messages",
            Description =
                "Gets Grasshopper runtime errors, warnings or remarks from the active definition. " +
                "Use when the user reports broken, red, orange or unexpected Grasshopper components. " +
                "Omit severity to return all messages, or filter by error, warning or remark. " +
                "This tool is read-only and does not modify the definition.",
            InputSchema = new
            {
                type = "object",
                properties = new
                {
                    severity = new
                    {
                        type = "string",
                        description = "Optional runtime message filter. Valid values: error, warning, remark. Omit to return all runtime messages.",
                        @enum = new[] { "error", "warning", "remark" }
                    }
                }
            },
            Handler = async args => McpToolResult.Text(await GhGetRuntimeMessages.GetRuntimeMessages(args))
        });

        // The optional filter is a single string. The description ties this tool to
        // gh_create_native_definition, whose component names must match the names listed here.
        Register(new McpToolDefinition
        {
            Name = "gh_list_native_components",
            Description =
                "Lists native Grasshopper components currently available in this Rhino session. " +
                "Always call this before gh_create_native_definition to confirm exact component names. " +
                "Optionally filter with a search term matching name, nickname or category.",
            InputSchema = new
            {
                type = "object",
                properties = new
                {
                    filter = new { type = "string", description = "Optional filter matching component name, nickname or category." }
                }
            },
            Handler = async args => McpToolResult.Text(await GhListNativeComponents.ListNativeComponents(args))
        });

        // Name and nodes are required, while connections may be omitted, so a graph of unconnected
        // nodes is a valid request. Each node needs id and component, and each connection needs
        // all four fields, with outputs and inputs addressed by integer index. For example, {
        // fromNode: "a", fromOutput: 0, toNode: "b", toInput: 1 } wires the first output of node a
        // to the second input of node b.
        Register(new McpToolDefinition
        {
            Name = "gh_create_native_definition",
            Description =
                "Creates a new native-only Grasshopper definition from a structured graph of nodes and connections. " +
                "Only components confirmed by gh_list_native_components() will be accepted. " +
                "Creates a new document; does not modify the currently open definition.",
            InputSchema = new
            {
                type = "object",
                required = new[] { "name", "nodes" },
                properties = new
                {
                    name = new { type = "string", description = "Name for the new definition." },
                    nodes = new
                    {
                        type = "array",
                        description = "List of nodes: { id, component, nickname, x, y }.",
                        items = new
                        {
                            type = "object",
                            required = new[] { "id", "component" },
                            properties = new
                            {
                                id        = new { type = "string", description = "Unique node identifier." },
                                component = new { type = "string", description = "Exact native Grasshopper component name." },
                                nickname  = new { type = "string", description = "Optional node nickname." },
                                x         = new { type = "number", description = "Optional canvas X coordinate." },
                                y         = new { type = "number", description = "Optional canvas Y coordinate." }
                            }
                        }
                    },
                    connections = new
                    {
                        type = "array",
                        description = "List of connections: { fromNode, fromOutput, toNode, toInput }.",
                        items = new
                        {
                            type = "object",
                            required = new[] { "fromNode", "fromOutput", "toNode", "toInput" },
                            properties = new
                            {
                                fromNode   = new { type = "string", description = "Source node identifier." },
                                fromOutput = new { type = "integer", description = "Source output index." },
                                toNode     = new { type = "string", description = "Target node identifier." },
                                toInput    = new { type = "integer", description = "Target input index." }
                            }
                        }
                    }
                }
            },
            Handler = async args => McpToolResult.Text(await GhCreateNativeDefinition.CreateNativeDefinition(args))
        });

        // The filled map becomes the Tools field through the static initializer.
        return map;
    }
}
