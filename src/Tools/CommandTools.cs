using System;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Rhino;

namespace RhinoAiMCP.Tools
{
    /// <summary>
    /// RhinoCommon-backed MCP tools. Every body runs on Rhino's UI thread via
    /// <see cref="RhinoThread.Run{T}"/> so it is safe to touch document objects.
    /// The async signature lets callers await without blocking the UI thread.
    /// </summary>
    internal static class CommandTools
    {
        /// <summary>
        /// Lists every Rhino command the host app currently exposes.
        /// </summary>
        public static Task<string> GetCommands(JObject args)
        {
            return RhinoThread.Run(() =>
            {
                // The names are sorted so the returned list has a stable order between calls.
                string[] names = Rhino.Commands.Command.GetCommandNames(true, true);
                return $"Comandos disponibles:\n{string.Join(", ", names.OrderBy(n => n))}";
            });
        }
    }
}
