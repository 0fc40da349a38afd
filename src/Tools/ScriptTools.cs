/*
 * Offers two script tools over the same input. RhinocerosOperator executes C# text against the
 * active Rhino document through ScriptExecutor inside RhinoThread.Run. ValidateScript only
 * compiles the text with ScriptExecutor.CreateOptions() and RhinoGlobals as the globals type, and
 * it never runs the script or touches the document.
 */
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Scripting;
using Microsoft.CodeAnalysis.Scripting;
using Newtonsoft.Json.Linq;
using Rhino;
using RhinoAiMCP.Internal;
using RhinoAiMCP.Mcp;
using System;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace RhinoAiMCP.Tools
{
    internal static class ScriptTools
    {
        public static Task<string> RhinocerosOperator(JObject args)
        {
            // The script is read before RhinoThread.Run, so a missing script throws
            // McpToolArgumentException straight to the caller rather than inside the delegate.
            string script = McpJsonHelpers.RequireString(args, "script");

            return RhinoThread.Run(() =>
            {
                var doc = RhinoDoc.ActiveDoc;
                if (doc == null) return "No hay documento activo.";

                var executor = new ScriptExecutor();
                string result = executor.ExecuteScript(script, doc);

                return string.IsNullOrWhiteSpace(result)
                    ? "Script executed successfully."
                    : result;
            });
        }

        // Tool to validate scripts
        public static async Task<string> ValidateScript(JObject args)
        {
            string script = McpJsonHelpers.RequireString(args, "script");

            try
            {
                var cs = CSharpScript.Create(script, ScriptExecutor.CreateOptions(), typeof(RhinoGlobals));
                var diagnostics = cs.GetCompilation().GetDiagnostics();
                // Warnings are dropped, and only errors decide validity.
                var errors = diagnostics.Where(d => d.Severity == DiagnosticSeverity.Error).ToList();

                if (errors.Count == 0)
                    return "✅ Script is valid, no compile errors found.";

                var sb = new StringBuilder("❌ Compile errors found:\n");
                foreach (var err in errors)
                {
                    sb.AppendLine($"- Line {err.Location.GetLineSpan().StartLinePosition.Line + 1}: {err.GetMessage()}");
                }
                return sb.ToString();
            }
            catch (Exception ex)
            {
                return $"❌ Validation failed: {ex.Message}";
            }
        }
    }
}
