/*
 * Exercises the Rhino tools through the HTTP helpers from RhinoSession, so every call goes through
 * a JSON-RPC tools/call to the server started by the shared collection fixture. Each test first
 * builds a fresh document with NewScene. It then checks the tool's returned text. For tools that
 * change the document or the view, it also checks the document or viewport state directly. All
 * tests share one host and run one at a time, and each relies on the document NewScene makes being
 * the one the tools read.
 */
using Newtonsoft.Json.Linq;
using Rhino;
using Rhino.Geometry;
using Xunit;
using static RhinoAiMCP.Tests.RhinoSession;

namespace RhinoAiMCP.Tests;

/// <summary>The Rhino tools, called over HTTP as an MCP client calls them, on a document of the test's making.</summary>
[Collection("Rhino")]
public class RhinoToolTests
{
    /// <summary>
    /// Single throws unless exactly one object carries the name, which NewScene guarantees for
    /// "North wall" and "Corner".
    /// </summary>
    private static Guid IdOf(RhinoDoc doc, string name) => doc.Objects.Single(o => o.Attributes.Name == name).Id;

    [Fact]
    public void GetSceneGroupsObjectsByLayer()
    {
        RhinoDoc doc = NewScene();

        string scene = ToolText("get_scene");

        Assert.Contains("- Total objects: 4", scene);
        // Splitting on the layer heading gives the text before the first heading plus one piece
        // per layer, so three pieces means exactly Default and Walls, in that order.
        string[] layers = scene.Split("## Layer: ");
        Assert.Equal(3, layers.Length);
        Assert.StartsWith("`Default`", layers[1]);
        // Split count minus one counts occurrences: the two unnamed points NewScene puts on
        // Default.
        Assert.Equal(2, layers[1].Split("- Point named `(unnamed)`").Length - 1);
        Assert.StartsWith("`Walls`", layers[2]);
        // Line endings are normalised to \n before comparing, so the block matches on hosts that
        // write \r\n; 5.00 is the length of the 3-4-5 line from the origin to (3, 4, 0).
        Assert.Contains($"- LineCurve named `North wall`\n  - Id: `{IdOf(doc, "North wall")}`\n  - Groups: No group\n" +
            "  - Description: A LineCurve approximately 5.00 units long, from (0.00, 0.00, 0.00) to (3.00, 4.00, 0.00).\n" +
            "  - World bounding box: Min (0.00, 0.00, 0.00), Max (3.00, 4.00, 0.00)\n", layers[2].Replace("\r\n", "\n"));
        Assert.Contains("- Point named `Corner`", layers[2]);
        // Corner was added to group 0 in NewScene, so its entry reports one group while the line
        // reports none.
        Assert.Contains("  - Groups: 1 group(s)", layers[2]);
    }

    [Fact]
    public void ListObjectsFiltersByTheArgumentsItsSchemaAdvertises()
    {
        RhinoDoc doc = NewScene();

        // Replies come in Spanish and open with the number of matches; the Walls layer holds the
        // line and the Corner point.
        string walls = ToolText("list_objects", new { layerPath = "Walls" });
        Assert.StartsWith("Objetos encontrados: 2", walls);
        Assert.Contains($"ID: {IdOf(doc, "North wall")} | Tipo: LineCurve | Capa: Walls | BBox: 0,0,0 -> 3,4,0", walls);
        Assert.Contains(IdOf(doc, "Corner").ToString(), walls);

        // The curve filter matches only the LineCurve, none of the three points.
        string curves = ToolText("list_objects", new { typeFilter = "curve" });
        Assert.StartsWith("Objetos encontrados: 1", curves);
        Assert.Contains("Tipo: LineCurve", curves);

        Assert.StartsWith("Objetos encontrados: 4", ToolText("list_objects"));
        // Filters combine: Default holds only points, so the curve filter leaves nothing and the
        // empty-result message comes back.
        Assert.Equal("No se encontraron objetos con esos filtros.", ToolText("list_objects", new { layerPath = "Default", typeFilter = "curve" }));
        // A layer that doesn't exist gets its own message, distinct from filters that match
        // nothing.
        Assert.Equal("No se encontró la capa 'Roof'.", ToolText("list_objects", new { layerPath = "Roof" }));
    }

    [Fact]
    public void RhinocerosOperatorRunsAScriptOnTheActiveDocument()
    {
        RhinoDoc doc = NewScene();

        // The script reaches the active document as doc, so the point lands in the document the
        // test holds.
        Assert.Equal("Script executed successfully.", ToolText("rhinoceros_operator", new { script = "doc.Objects.AddPoint(new Point3d(5,6,7)); doc.Views.Redraw();" }));

        // Four scene objects plus the scripted point make five; Last is the new one.
        Assert.Equal(5, doc.Objects.Count());
        var added = Assert.IsType<Rhino.Geometry.Point>(doc.Objects.Last().Geometry);
        Assert.Equal(new Point3d(5, 6, 7), added.Location);
    }

    [Fact]
    public void RhinocerosOperatorReportsCompileErrorsAndAMissingScript()
    {
        RhinoDoc doc = NewScene();

        // Point3d takes no two coordinates, so the script is rejected at compile time and the
        // document keeps its four objects.
        Assert.StartsWith("Compilation error:", ToolText("rhinoceros_operator", new { script = "doc.Objects.AddPoint(new Point3d(5,6));" }));
        Assert.Equal(4, doc.Objects.Count());

        // Omitting script entirely gives a result flagged isError rather than an ordinary text
        // reply.
        JObject missing = CallTool("rhinoceros_operator");
        Assert.True((bool)missing["isError"]);
        Assert.Equal("Missing required argument 'script'.", (string)missing["content"][0]["text"]);
    }

    [Fact]
    public void ValidateScriptCompilesAsTheOperatorRuns()
    {
        RhinoDoc doc = NewScene();

        // The same script as the operator test compiles, but validation must not run it: the count
        // stays at four.
        Assert.Equal("✅ Script is valid, no compile errors found.", ToolText("validate_script", new { script = "doc.Objects.AddPoint(new Point3d(5,6,7)); doc.Views.Redraw();" }));
        Assert.Equal(4, doc.Objects.Count());

        string invalid = ToolText("validate_script", new { script = "int y = 1;\nint x = ;" });
        Assert.StartsWith("❌ Compile errors found:", invalid);
        // The error on the script's second line is reported with its 1-based line number.
        Assert.Contains("- Line 2: ", invalid);
    }

    [Fact]
    public void UndoRevertsTheLastAdditionUntilNothingIsLeft()
    {
        RhinoDoc doc = NewScene();

        // NewScene's last addition is the grouped Corner point, so one undo leaves three objects
        // without it.
        Assert.Equal("✅ Última operación revertida.", ToolText("undo_last_operation"));
        Assert.Equal(3, doc.Objects.Count());
        Assert.DoesNotContain(doc.Objects, o => o.Attributes.Name == "Corner");

        // A freshly created document has no undo history, so the tool reports there was nothing to
        // revert.
        RhinoDoc.Create(null);
        Assert.Equal("⚠️ No había nada que revertir.", ToolText("undo_last_operation"));
    }

    [Fact]
    public void GetViewportImageAnswersWithAPng()
    {
        NewScene();

        // Unlike the text tools, this reply's first content item is an image item carrying base64
        // data.
        JToken image = CallTool("get_viewport_image")["content"][0];

        Assert.Equal("image", (string)image["type"]);
        Assert.Equal("image/png", (string)image["mimeType"]);
        byte[] png = Convert.FromBase64String((string)image["data"]);
        // The decoded bytes must begin with the start of the PNG file signature.
        Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, png.Take(4));
    }

    [Fact]
    public void ZoomToObjectZoomsToItsBoxAndRefusesABadGuid()
    {
        RhinoDoc doc = NewScene();

        Assert.Equal("✅ Vista centrada en el objeto.", ToolText("zoom_to_object", new { objectId = IdOf(doc, "North wall").ToString() }));
        // The line runs from the origin to (3, 4, 0), so its bounding box centre, and thus the
        // camera target after zooming, is (1.5, 2, 0).
        Assert.Equal(new Point3d(1.5, 2, 0), doc.Views.ActiveView.ActiveViewport.CameraTarget);

        // A malformed id and a well-formed id with no object behind it get different messages.
        Assert.Equal("❌ objectId no es un GUID válido.", ToolText("zoom_to_object", new { objectId = "not-a-guid" }));
        Assert.Equal("❌ No se encontró ningún objeto con ese ID.", ToolText("zoom_to_object", new { objectId = Guid.NewGuid().ToString() }));
    }

    [Fact]
    public void GetCommandsListsTheRegisteredCommands()
    {
        // Only the plug-in's own command is expected, on the line after the header.
        Assert.Equal("Comandos disponibles:\nRhinoAiMCP", ToolText("get_commands"));
    }
}
