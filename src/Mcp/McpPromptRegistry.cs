/*
 * Keeps a fixed, name-keyed table of the prompts the server offers, built once by Build in the
 * static initializer. Each entry's GetText points at a static method of the prompt classes, so
 * text is produced on request rather than stored. The router enumerates All for prompts/list and
 * calls TryGet for prompts/get.
 */
using System.Collections.Generic;

namespace RhinoAiMCP.Mcp
{
    internal static class McpPromptRegistry
    {
        private static readonly Dictionary<string, McpPromptDefinition> Prompts = Build();

        private static Dictionary<string, McpPromptDefinition> Build()
        {
            // TryGet matches on the key while listing shows Name, so each key must equal its
            // entry's Name for a listed prompt to be retrievable. Keys compare case-sensitively,
            // so "Modeling_Rhinoceros" would not be found.
            return new Dictionary<string, McpPromptDefinition>
            {
                ["modeling_rhinoceros"] = new McpPromptDefinition
                {
                    Name = "modeling_rhinoceros",
                    Description = "Preferred strategy for creating and managing assets in Rhinoceros using available tools.",
                    GetText = RhinoAiMCP.Prompts.RhinoPrompts.ModelingRhinoceros
                },
                ["working_with_grasshopper"] = new McpPromptDefinition
                {
                    Name = "working_with_grasshopper",
                    Description = "Preferred strategy for inspecting and diagnosing Grasshopper definitions. Defaults to native Rhino and Grasshopper components and requires explicit user approval before recommending third-party plugins.",
                    GetText = RhinoAiMCP.Prompts.GrasshopperPrompts.WorkingWithGrasshopper
                },
            };
        }

        public static IEnumerable<McpPromptDefinition> All => Prompts.Values;

        public static bool TryGet(string name, out McpPromptDefinition? definition)
            => Prompts.TryGetValue(name, out definition);
    }
}
