/*
 * Reads string arguments out of tool-call JSON and defines the objects that carry tools, prompts
 * and tool results between the registries and the request router. RequireString builds on
 * GetString and reports bad input through McpToolArgumentException, which the router answers with
 * the bare message instead of a generic failure. Each McpToolResult factory adds one anonymous
 * content item, and that item's lowercase property names form its fields.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;

namespace RhinoAiMCP.Mcp
{
    internal static class McpJsonHelpers
    {
        public static string GetString(JObject? args, string name, string? defaultValue = null)
        {
            if (args == null) return defaultValue;
            var t = args[name];
            // Only string tokens count: {"script": 5} or an explicit JSON null returns
            // defaultValue rather than a converted value.
            if (t == null || t.Type != JTokenType.String) return defaultValue;
            return t.Value<string>();
        }

        public static string RequireString(JObject? args, string name)
        {
            var val = GetString(args, name);
            // Whitespace-only values count as missing, so "  " throws just like an absent key.
            if (string.IsNullOrWhiteSpace(val))
                throw new McpToolArgumentException($"Missing required argument '{name}'.");
            return val;
        }
    }

    internal sealed class McpToolArgumentException : Exception
    {
        public McpToolArgumentException(string message) : base(message) { }
    }

    public sealed class McpToolResult
    {
        public List<object> Content { get; } = new List<object>();
        public bool IsError { get; set; }

        public static McpToolResult Text(string text)
            => new McpToolResult { Content = { new { type = "text", text } } };

        public static McpToolResult Image(byte[] bytes, string mimeType)
            => new McpToolResult { Content = { new { type = "image", data = Convert.ToBase64String(bytes), mimeType } } };

        public static McpToolResult Error(string message)
            => new McpToolResult { IsError = true, Content = { new { type = "text", text = message } } };
    }

    public sealed class McpToolDefinition
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public object InputSchema { get; set; }
        public Func<JObject, System.Threading.Tasks.Task<McpToolResult>> Handler { get; set; }
    }

    public sealed class McpPromptDefinition
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public Func<string> GetText { get; set; }
    }
}
