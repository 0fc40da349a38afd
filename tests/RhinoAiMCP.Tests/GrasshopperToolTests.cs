/*
 * Drives the Grasshopper tools end to end. Each test sets up shared static Grasshopper state,
 * mostly by putting a GH_Document on the canvas that OpenCanvas gives, and calls a tool by name
 * through ToolText, with an anonymous object as arguments. It then checks the returned text and,
 * for creation, the document the tool leaves on the canvas. Because that state lives in the static
 * Instances class, the class joins the "Rhino" xUnit collection, whose tests do not run in
 * parallel with one another.
 */
using Grasshopper;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Special;
using Xunit;
using static RhinoAiMCP.Tests.RhinoSession;
using static RhinoAiMCP.Tests.TestComponents;

namespace RhinoAiMCP.Tests;

/// <summary>The Grasshopper tools, called over HTTP as an MCP client calls them, with the test's component library loaded.</summary>
[Collection("Rhino")]
public class GrasshopperToolTests
{
    /// <summary>
    /// The second node names the component in lower case, yet the test expects both nodes to be
    /// created. Its connection goes from n1's output 0 to n2's input 1, and n1's x and y are later
    /// checked as its pivot.
    /// </summary>
    private static readonly object TwoNodeGraph = new
    {
        name = "Sum",
        nodes = new object[]
        {
            new { id = "n1", component = "Addition", x = 10, y = 20 },
            new { id = "n2", component = "addition", nickname = "Total" },
        },
        connections = new[] { new { fromNode = "n1", fromOutput = 0, toNode = "n2", toInput = 1 } },
    };

    /// <summary>Opens a canvas on a solved document: two connected additions, a parameter alone, a group, one object selected.</summary>
    private static (GH_Document Document, Addition First, Addition Second) OpenDocument()
    {
        var doc = new GH_Document();
        var first = new Addition();
        var second = new Addition();
        // AddObject creates attributes for an object that has none, so setting Selected at the end
        // only works after the object is added.
        doc.AddObject(first, false);
        doc.AddObject(second, false);
        // This connects the two additions, which the summary test later counts as its single
        // connection.
        second.Params.Input[0].AddSource(first.Params.Output[0]);
        doc.AddObject(new Param_GenericObject(), false);
        doc.AddObject(new GH_Group(), false);
        first.Attributes.Selected = true;
        // Solving before the canvas gets the document leaves SolutionState at PostProcess, which
        // the summary test asserts.
        doc.NewSolution(false);
        OpenCanvas().Document = doc;
        return (doc, first, second);
    }

    [Fact]
    public void ListNativeComponentsListsTheCoreLibraryByCategory()
    {
        string catalog = ToolText("gh_list_native_components");
        // A total of 1 means only Addition is listed; the names of the other three test components
        // must not appear.
        Assert.Contains("Total native components: 1", catalog);
        // Line endings are normalised so that the multi-line expectation also holds where the tool
        // writes "\r\n".
        Assert.Contains("[Maths/Operators]\n- Name: Addition | NickName: A+B | Type: RhinoAiMCP.Tests.TestComponents+Addition | GUID: 2b8c0e0a-1111-4f6e-8a55-3a7f1d2c0001", catalog.Replace("\r\n", "\n"));
        Assert.DoesNotContain("Hidden Counter", catalog);
        Assert.DoesNotContain("Old Division", catalog);
        Assert.DoesNotContain("Plugin Widget", catalog);

        // Each filter matches a different field, the name, the nickname and the category, and each
        // differs in case, so all three must match without regard to case.
        foreach (string filter in new[] { "addit", "a+b", "MATHS" })
            Assert.Contains($"Total native components matching '{filter}': 1", ToolText("gh_list_native_components", new { filter }));
        Assert.Equal("No native Grasshopper components were found matching 'Widget'.", ToolText("gh_list_native_components", new { filter = "Widget" }));
    }

    [Fact]
    public void CreateNativeDefinitionPutsASolvedGraphOnTheCanvas()
    {
        GH_Canvas canvas = OpenCanvas();

        string report = ToolText("gh_create_native_definition", TwoNodeGraph);

        Assert.Contains("Nodes created: 2\nConnections created: 1\nRuntime errors: 0\nRuntime warnings: 2\n", report.Replace("\r\n", "\n"));
        GH_Document doc = canvas.Document;
        Assert.Equal(2, doc.ObjectCount);
        Assert.Equal(GH_ProcessStep.PostProcess, doc.SolutionState);
        Assert.Contains(doc, Instances.DocumentServer);
        // Nodes are added in the order given, so index 1 is n2. Its single source on input 1 must
        // be n1's output 0.
        var total = (IGH_Component)doc.Objects[1];
        Assert.Equal("Total", total.NickName);
        Assert.Same(((IGH_Component)doc.Objects[0]).Params.Output[0], total.Params.Input[1].Sources.Single());
        Assert.Equal(new System.Drawing.PointF(10, 20), doc.Objects[0].Attributes.Pivot);
    }

    [Fact]
    public void CreateNativeDefinitionRefusesABadGraphAndKeepsTheCanvas()
    {
        // This opens a document first so the test can show, at the end, that none of the three
        // refused graphs replaced it on the canvas.
        GH_Document kept = OpenDocument().Document;

        Assert.StartsWith("The following components could not be resolved as native Grasshopper components: Plugin Widget.",
            ToolText("gh_create_native_definition", new { name = "x", nodes = new[] { new { id = "n1", component = "Plugin Widget" } } }));
        // The ids "n1" and "N1" differ only in case and are still refused as duplicates.
        Assert.Equal("Duplicate node id 'N1'. Every node id must be unique within a Grasshopper definition.",
            ToolText("gh_create_native_definition", new { name = "x", nodes = new[] { new { id = "n1", component = "Addition" }, new { id = "N1", component = "Addition" } } }));
        Assert.Contains("- Node 'n2' has no input at index 5.",
            ToolText("gh_create_native_definition", new
            {
                name = "x",
                nodes = new[] { new { id = "n1", component = "Addition" }, new { id = "n2", component = "Addition" } },
                connections = new[] { new { fromNode = "n1", fromOutput = 0, toNode = "n2", toInput = 5 } },
            }));

        Assert.Same(kept, Instances.ActiveCanvas.Document);
    }

    [Fact]
    public void DocumentSummaryCountsTheDefinition()
    {
        var (doc, first, second) = OpenDocument();

        string summary = ToolText("gh_get_document_summary").Replace("\r\n", "\n");

        Assert.Contains($"Document ID: {doc.DocumentID}\n", summary);
        Assert.Contains("Solution state: PostProcess\n", summary);
        // Four top-level objects are the two additions, the lone parameter and the group. The
        // additions' own input and output parameters are not counted as parameters.
        Assert.Contains("Top-level objects: 4\nComponents: 2\nParameters: 1\nGroups: 1\nConnections: 1\nSelected objects: 1\nWarnings: 2\nErrors: 0\n", summary);
        Assert.Contains($"- A+B | Type: RhinoAiMCP.Tests.TestComponents+Addition | Inputs: 2 | Outputs: 1 | ID: {first.InstanceGuid}", summary);
        Assert.Contains($"ID: {second.InstanceGuid}", summary);
    }

    [Fact]
    public void RuntimeMessagesComeErrorsFirstAndNarrowBySeverity()
    {
        var (_, first, second) = OpenDocument();
        // These messages are added after the solve in OpenDocument, and messages are cleared only
        // when a solution runs, so the tool reads them as added.
        second.AddRuntimeMessage(GH_RuntimeMessageLevel.Remark, "Inputs are summed as numbers");
        first.AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Overflow");

        string all = ToolText("gh_get_runtime_messages");
        Assert.Contains("Messages found: 5", all);
        int error = all.IndexOf("[Error]"), warning = all.IndexOf("[Warning]"), remark = all.IndexOf("[Remark]");
        // IndexOf gives the first occurrence of each tag, so this checks that all errors come
        // before warnings and all warnings before remarks.
        Assert.True(error >= 0 && error < warning && warning < remark);

        string warnings = ToolText("gh_get_runtime_messages", new { severity = "warning" });
        Assert.Contains("Messages found: 3", warnings);
        Assert.DoesNotContain("[Error]", warnings);

        // The new document has no file path, so its display name is "unnamed" and the reply names
        // it.
        OpenCanvas().Document = new GH_Document();
        Assert.Equal("No se encontraron mensajes runtime en la definición activa 'unnamed'.", ToolText("gh_get_runtime_messages"));
    }

    [Fact]
    public void DependenciesTellNativeOnlyFromExternalLibraries()
    {
        // A document holding only a parameter and a group reports native_only, as does the
        // two-addition document. Adding a PluginWidget then switches the mode and lists both its
        // library and Grasshopper with versions.
        var native = new GH_Document();
        native.AddObject(new Param_GenericObject(), false);
        native.AddObject(new GH_Group(), false);
        OpenCanvas().Document = native;
        Assert.Contains("Mode: native_only", ToolText("gh_get_document_dependencies"));

        GH_Document doc = OpenDocument().Document;
        Assert.Contains("Mode: native_only", ToolText("gh_get_document_dependencies"));

        doc.AddObject(new PluginWidget(), false);
        string report = ToolText("gh_get_document_dependencies");
        Assert.Contains("Mode: external_plugins_detected", report);
        Assert.Contains("- RhinoAiMCP.Tests v", report);
        Assert.Contains("- Grasshopper v", report);
    }

    [Fact]
    public void WithNoCanvasOpenTheToolsSaySo()
    {
        // With no canvas, the three reading tools report a missing definition, while creation
        // reports a missing canvas.
        Instances.ActiveCanvas = null;

        foreach (string tool in new[] { "gh_get_document_summary", "gh_get_runtime_messages", "gh_get_document_dependencies" })
            Assert.StartsWith("No active Grasshopper definition was found.", ToolText(tool));
        Assert.StartsWith("No active Grasshopper canvas was found.", ToolText("gh_create_native_definition", TwoNodeGraph));
    }
}
