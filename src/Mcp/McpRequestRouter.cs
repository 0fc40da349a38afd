/*
 * Turns MCP tools/list, tools/call, prompts/list and prompts/get requests into anonymous response
 * objects built from the tool and prompt registries. For tools/call it looks up the named tool,
 * hands the handler an arguments object and maps every outcome to a content list plus an isError
 * flag: unknown names, results, argument exceptions and other exceptions. Argument errors keep
 * their message as-is, while other exceptions get a failure prefix.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace RhinoAiMCP.Mcp
{
    internal static class McpRequestRouter
    {
        public static object HandleToolsList()
        {
            return new
            {
                tools = McpToolRegistry.All.Select(t => new
                {
                    name = t.Name,
                    description = t.Description,
                    inputSchema = t.InputSchema
                }).ToList()
            };
        }

        public static async Task<object> HandleToolsCallAsync(JObject? paramsObj)
        {
            var name = McpJsonHelpers.GetString(paramsObj, "name");
            // A missing name and an unregistered one get the same reply, and an absent name reads
            // as "Unknown tool: ''".
            if (string.IsNullOrWhiteSpace(name) || !McpToolRegistry.TryGet(name!, out var tool))
                return new { content = McpToolResult.Error($"Unknown tool: '{name}'.").Content, isError = true };

            // An absent or non-object arguments value, such as an array, becomes an empty JObject,
            // so handlers never receive null.
            var args = paramsObj?["arguments"] as JObject ?? new JObject();

            try
            {
                // Handler results pass through unchanged, so a handler can report an error by
                // setting IsError without throwing.
                var result = await tool!.Handler(args);
                return new { content = result.Content, isError = result.IsError };
            }
            catch (McpToolArgumentException ex) // Argumento faltante/incorrecto del cliente
            {
                return new { content = McpToolResult.Error(ex.Message).Content, isError = true };
            }
            catch (Exception ex) // Error genuino de ejecución
            {
                return new { content = McpToolResult.Error("❌ Tool execution failed: " + ex.Message).Content, isError = true };
            }
        }

        public static object HandlePromptsList()
        {
            return new
            {
                prompts = McpPromptRegistry.All.Select(p => new
                {
                    name = p.Name,
                    description = p.Description,
                    arguments = Array.Empty<object>()
                }).ToList()
            };
        }

        public static object HandlePromptsGet(JObject? paramsObj)
        {
            var name = McpJsonHelpers.GetString(paramsObj, "name");
            // Unknown prompts get an ordinary reply with no messages and no error flag, unlike
            // unknown tools.
            if (string.IsNullOrWhiteSpace(name) || !McpPromptRegistry.TryGet(name!, out var prompt))
                return new { description = "Unknown prompt.", messages = Array.Empty<object>() };

            return new
            {
                description = prompt!.Description,
                messages = new[]
                {
                    new
                    {
                        role = "user",
                        content = new { type = "text", text = prompt.GetText() }
                    }
                }
            };
        }
    }
}
