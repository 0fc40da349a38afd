/*
 * Compiles and runs C# script text against a Rhino document with the Roslyn scripting API.
 * CreateOptions supplies the references and namespace imports. ExecuteScript evaluates the script
 * with a RhinoGlobals instance so the script sees the document as doc, blocks until it finishes
 * and redraws the views. Each kind of failure becomes a message that is written to the Rhino
 * command line and also returned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Versioning;
using Microsoft.CodeAnalysis.CSharp.Scripting;
using Microsoft.CodeAnalysis.Scripting;
using Rhino;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.Geometry;

namespace RhinoAiMCP.Internal
{
    public class ScriptExecutor
    {
        /// <summary>
        /// The references and imports a script is compiled with, whether it is run or only validated.
        /// </summary>
        public static ScriptOptions CreateOptions()
        {
            return ScriptOptions.Default
                .AddReferences(
                    typeof(object).Assembly,
                    typeof(Uri).Assembly,
                    typeof(List<>).Assembly,
                    typeof(Rhino.RhinoApp).Assembly,
                    typeof(Rhino.Geometry.GeometryBase).Assembly,
                    typeof(Rhino.Geometry.Brep).Assembly,
                    typeof(Rhino.Geometry.Surface).Assembly,
                    typeof(Rhino.Geometry.Intersect.Intersection).Assembly,
                    typeof(Rhino.DocObjects.ObjectType).Assembly,
                    typeof(Rhino.Input.Custom.GetPoint).Assembly,
                    typeof(Rhino.Collections.ArchivableDictionary).Assembly,
                    typeof(Rhino.Render.RenderMaterial).Assembly,
                    typeof(Rhino.Display.DisplayModeDescription).Assembly)
                .AddImports(
                    "System",
                    "System.IO",
                    "System.Net",
                    "System.Linq",
                    "System.Collections",
                    "System.Collections.Generic",
                    "Rhino",
                    "Rhino.Commands",
                    "Rhino.Geometry",
                    "Rhino.Geometry.Intersect",
                    "Rhino.DocObjects",
                    "Rhino.Input",
                    "Rhino.Input.Custom",
                    "Rhino.Collections",
                    "Rhino.Render",
                    "Rhino.Display");
        }

        /// <summary>
        /// Returns null on success and the error text otherwise, so callers check the result for
        /// null rather than catching exceptions.
        /// </summary>
        public string ExecuteScript(string code, RhinoDoc doc)
        {
            try
            {
                var options = CreateOptions();

                // Execute script, passing in our globals object containing doc
                CSharpScript.EvaluateAsync(code, options, new RhinoGlobals { doc = doc }).Wait();

                // The redraw is reached only when the script completed without throwing, so it
                // shows the script's changes; a failing script skips it.
                doc.Views.Redraw();

                return null; // Success
            }
            catch (CompilationErrorException ex)
            {
                // Each compiler diagnostic goes on its own line, with the location and message it
                // reports.
                var msg = "Compilation error:\n" + string.Join("\n", ex.Diagnostics);
                Rhino.RhinoApp.WriteLine(msg);
                return msg;
            }
            catch (AggregateException ex)
            {
                // Waiting on the task wraps failures in AggregateException. Flatten unwraps
                // nesting so the first inner message is shown, falling back to the outer message.
                var msg = "Aggregate execution error: " + (ex.Flatten().InnerException?.Message ?? ex.Message);
                Rhino.RhinoApp.WriteLine(msg);
                return msg;
            }
            catch (Exception ex)
            {
                var msg = "Script execution error: " + ex.Message;
                if (ex.InnerException != null)
                {
                    msg += "\nInner exception: " + ex.InnerException.Message;
                }

                Rhino.RhinoApp.WriteLine(msg);
                return msg;
            }
        }
    }

    /// <summary>
    /// Roslyn exposes the public members of the globals object as top-level names, so scripts refer
    /// to the document simply as doc.
    /// </summary>
    public class RhinoGlobals
    {
        public RhinoDoc doc;
    }
}
