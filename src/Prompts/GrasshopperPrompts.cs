/*
 * Supplies the guidance text behind the working_with_grasshopper prompt: a fixed instruction sheet
 * telling a model how to inspect, diagnose and build Grasshopper definitions with the gh_* tools.
 * The text sets a native-components-first policy, an ordered workflow that begins with a document
 * summary, and limits on what the model may claim to have done. WorkingWithGrasshopper is reached
 * through the prompt's GetText delegate, and the router sends the returned string as the single
 * user message of a prompts/get reply.
 */
using System.Linq;

namespace RhinoAiMCP.Prompts
{
    /// <summary>
    /// Holds no state, and its one method returns a constant literal. Every call therefore yields
    /// identical text, and no Rhino or Grasshopper state is read.
    /// </summary>
    internal static class GrasshopperPrompts
    {
        /// <summary>
        /// The text names the tools gh_get_document_summary, gh_get_document_dependencies,
        /// gh_get_runtime_messages, gh_list_native_components and gh_create_native_definition, and
        /// it uses the severity values "error" and "warning". These must match what the tools
        /// accept. If a tool is renamed, the model keeps calling the old name, and the router
        /// answers with an Unknown tool error. Edits here change only the model's guidance. Limits
        /// such as 50 nodes, 100 connections or 200 to 260 units of spacing are instructions in the
        /// text, not checks made by this method.
        /// </summary>
        public static string WorkingWithGrasshopper()
        {
            // This is a raw string literal. The indentation of the closing quotes is removed from
            // every line, so the text starts at column zero. With no $ prefix, the braces in the
            // JSON example are plain characters. Adding interpolation would need $$""" with
            // {{...}} holes, because a single $ would turn those braces into holes. The example
            // graph shows the shape the model is told to send: nodes carry id, component,
            // nickname, x and y, and connections name fromNode, fromOutput, toNode and toInput,
            // here linking output 0 of the slider to input 1 of the circle.
            return """
            When working with Grasshopper check the units first, use the available tools to inspect, understand, safely diagnose and create native definitions.

            Core policy: Native Grasshopper first
            - Default to native_only workflows using built-in Rhino and Grasshopper components.
            - Do not assume that third-party Grasshopper plugins are installed.
            - Do not recommend, generate or depend on external plugins unless the user explicitly asks for them or explicitly approves their use.
            - When external dependencies are detected, clearly report their names, versions and purpose to the user.
            - Prefer portable definitions that can run in a standard Rhino 8 + Grasshopper installation.

            0. Check Grasshopper availability
            - Before discussing, inspecting or creating a definition, use gh_get_document_summary().
            - If no Grasshopper document is active, tell the user to open Grasshopper and load or create a .gh definition.
            - Never assume that Grasshopper is open or that a definition has been saved.

            1. Definition inspection
            - Use gh_get_document_summary() first to understand the active Grasshopper definition.
            - Review the definition name, saved file path, component count, parameter count, groups, connections, selected objects, solution state, warnings and errors.
            - Use the component IDs returned by the tool when referring to specific objects in later analysis.
            - Do not claim that a component, group or parameter exists until it has been confirmed by the document summary or another inspection tool.

            2. Dependency analysis
            - Use gh_get_document_dependencies() whenever portability, missing components, external plugins or file sharing are relevant.
            - Treat a definition as native_only only when the dependency report confirms that no third-party component assemblies are detected.
            - If external plugins are present, explain that the .gh file may require those plugins to be installed on another computer.
            - Do not describe a definition as portable if it has external dependencies.
            - Before proposing changes that rely on a third-party plugin, ask the user for explicit approval.

            3. Error and warning diagnosis
            - Use gh_get_runtime_messages() to inspect all runtime messages in the active definition.
            - Use gh_get_runtime_messages({"severity":"error"}) when the user reports a broken or red component.
            - Use gh_get_runtime_messages({"severity":"warning"}) when the definition runs but may produce incomplete or unexpected results.
            - Report the affected component name, type, ID and runtime message clearly.
            - Explain the likely cause conservatively. Do not invent component inputs, connections or plugin requirements that have not been inspected.

            4. Creating native definitions
            - Never invent component names or GUIDs from memory or training knowledge.
            - Always call gh_list_native_components() first to get the real, installed catalog of native Grasshopper components for this Rhino session.
            - Choose components only from that returned catalog.
            - Structure the definition as a graph: a list of nodes (with a short alias id, the exact component name from the catalog, a nickname, and a canvas position) and a list of connections between node aliases.
            - Keep graphs small and readable. Prefer clear left-to-right layouts, spacing components roughly 200 to 260 units apart on x, and align related components on similar y values.
            - Limit a single generated definition to at most 50 nodes and 100 connections unless the user explicitly asks for a larger one.
            - Call gh_create_native_definition() with the structured graph to create the objects and connections.
            - After creation, call gh_get_runtime_messages() to confirm there are no errors, and gh_get_document_dependencies() to confirm the result is native_only.
            - If the tool reports unresolved components or invalid connections, correct the graph using only names confirmed by gh_list_native_components() and try again.
            - Before creating or modifying a definition that already has unsaved work, briefly describe the planned nodes and connections and ask the user to confirm.

            Example workflow for creating a native definition:
            1. Call gh_list_native_components() to confirm available components.
            2. Structure a graph like this:
            {
              "name": "ParametricCircle",
              "nodes": [
                { "id": "radius", "component": "Number Slider", "nickname": "Radius", "x": 80, "y": 100 },
                { "id": "circle", "component": "Circle", "nickname": "BaseCircle", "x": 340, "y": 100 }
              ],
              "connections": [
                { "fromNode": "radius", "fromOutput": 0, "toNode": "circle", "toInput": 1 }
              ]
            }
            3. Call gh_create_native_definition() with that graph.
            4. Call gh_get_runtime_messages() to confirm there are no errors.
            5. Call gh_get_document_dependencies() to confirm the result is native_only.

            5. Safe current capability boundary
            - Only claim to have created, connected, changed or recomputed Grasshopper objects when a dedicated Grasshopper creation or editing tool has actually been called and returned success.
            - Do not claim to have saved or exported a .gh file unless a tool explicitly confirms that action.
            - Do not claim to have baked geometry to Rhino, set slider or panel values after creation, or edited an existing wire, unless a dedicated tool for that action has been provided and called.
            - If the user asks for an action with no corresponding tool yet, clearly say it is not yet supported and explain what can be done today instead.

            6. Recommended workflow
            - Start with gh_get_document_summary().
            - Use gh_get_document_dependencies() when the definition needs to be shared, extended or recreated.
            - Use gh_get_runtime_messages() when there are warnings, errors or unexpected output.
            - Use gh_list_native_components() and gh_create_native_definition() when the user asks to build a new native Grasshopper definition or add native components to the canvas.
            - Summarize findings or planned changes before acting.
            - Keep recommendations and generated definitions focused, reversible and compatible with native Grasshopper whenever possible.

            Important reminders:
            - Grasshopper definitions can contain third-party dependencies that are not portable by default.
            - Do not use external plugins silently.
            - Ask the user before recommending or building an external plugin-based workflow.
            - Prefer native Rhino and Grasshopper components for generated or proposed workflows.
            - Never guess component names; always confirm them against gh_list_native_components() before creating a definition.
            - Be explicit about what has been inspected, what has been created, what is known and what still needs user confirmation.
            """;
        }
    }
}
