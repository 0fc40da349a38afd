/*
 * Registers four Grasshopper components with the component server: three as a core library and one
 * as a non-core library. Together they give a catalog with a plain entry, a hidden one, an
 * obsolete one and one from a non-core library. Only Addition has parameters and a ComputeData
 * override. RhinoSession calls Load once at start-up, before any test runs.
 */
using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters;

namespace RhinoAiMCP.Tests;

/// <summary>A small component library, loaded into Grasshopper's component server as the host does at start.</summary>
public static class TestComponents
{
    public static void Load()
    {
        // The isCoreLibrary flag is what sets these three apart from PluginWidget.
        Instances.ComponentServer.LoadLibrary(new[] { typeof(Addition), typeof(HiddenCounter), typeof(OldDivision) }, isCoreLibrary: true);
        Instances.ComponentServer.LoadLibrary(new[] { typeof(PluginWidget) }, isCoreLibrary: false);
    }

    public class Addition : GH_Component
    {
        public Addition() : base("Addition", "A+B", "Adds two numbers", "Maths", "Operators")
        {
            // Two generic inputs and one output; their nicknames A, B and R are what the warnings
            // name.
            Params.Input.Add(new Param_GenericObject { Name = "A", NickName = "A" });
            Params.Input.Add(new Param_GenericObject { Name = "B", NickName = "B" });
            Params.Output.Add(new Param_GenericObject { Name = "Result", NickName = "R" });
        }

        /// <summary>
        /// Each component has a fixed GUID, differing only in the last digits, so it is identified
        /// the same way on every run.
        /// </summary>
        public override Guid ComponentGuid => new Guid("2b8c0e0a-1111-4f6e-8a55-3a7f1d2c0001");

        public override void ComputeData()
        {
            // Nothing is computed: each input with no wired source gets a warning with its
            // nickname, so an unconnected Addition warns for both A and B.
            foreach (IGH_Param input in Params.Input.Where(input => input.Sources.Count == 0))
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, $"Input parameter {input.NickName} failed to collect data");
        }
    }

    public class HiddenCounter : GH_Component
    {
        public HiddenCounter() : base("Hidden Counter", "Count", "Not shown in the catalog", "Maths", "Util") { }
        public override Guid ComponentGuid => new Guid("2b8c0e0a-1111-4f6e-8a55-3a7f1d2c0002");
        /// <summary>
        /// Hidden exposure keeps this component loaded but out of the catalog display.
        /// </summary>
        public override GH_Exposure Exposure => GH_Exposure.hidden;
    }

    public class OldDivision : GH_Component
    {
        public OldDivision() : base("Old Division", "A/B", "Replaced by a newer component", "Maths", "Operators") { }
        public override Guid ComponentGuid => new Guid("2b8c0e0a-1111-4f6e-8a55-3a7f1d2c0003");
        public override bool Obsolete => true;
    }

    public class PluginWidget : GH_Component
    {
        /// <summary>
        /// Same category and subcategory as Addition, but loaded as non-core.
        /// </summary>
        public PluginWidget() : base("Plugin Widget", "Widget", "From a third-party library", "Maths", "Operators") { }
        public override Guid ComponentGuid => new Guid("2b8c0e0a-1111-4f6e-8a55-3a7f1d2c0004");
    }
}
