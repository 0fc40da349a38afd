using System.Text;
using Grasshopper;
using Grasshopper.GUI.Canvas;
using Newtonsoft.Json.Linq;
using Rhino;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Runtime.InProcess;
using RhinoAiMCP;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RhinoAiMCP.Tests;

/// <summary>
/// One "Rhino" for the whole run: the host started, the plug-in loaded, the test component library
/// loaded into Grasshopper, and the MCP server started directly (behind the licence check, which
/// refuses every key here) on its fixed port.
/// </summary>
public sealed class RhinoSession : IDisposable
{
    private static readonly HttpClient Http = new HttpClient();
    private readonly RhinoCore _core;
    private readonly MCPServer _server = new MCPServer();

    public RhinoSession()
    {
        // The stored licence lives under HOME: never the real one.
        Environment.SetEnvironmentVariable("HOME", Directory.CreateTempSubdirectory("rhinoaimcp-home").FullName);
        _core = new RhinoCore();
        _ = new RhinoAiMCPPlugin();
        TestComponents.Load();
        _server.Start();
    }

    public void Dispose()
    {
        _server.Stop();
        _core.Dispose();
    }

    /// <summary>A new active document: two points on "Default", a named line on "Walls", a named point in a group on "Walls".</summary>
    public static RhinoDoc NewScene()
    {
        RhinoDoc doc = RhinoDoc.Create(null);
        int walls = doc.Layers.Add("Walls", System.Drawing.Color.Red);
        doc.Objects.AddPoint(new Point3d(1, 2, 3));
        doc.Objects.AddPoint(new Point3d(-1, 0, 0));
        doc.Objects.Add(new LineCurve(new Point3d(0, 0, 0), new Point3d(3, 4, 0)), new ObjectAttributes { Name = "North wall", LayerIndex = walls });
        var grouped = new ObjectAttributes { Name = "Corner", LayerIndex = walls };
        grouped.AddToGroup(0);
        doc.Objects.Add(new Rhino.Geometry.Point(new Point3d(3, 4, 0)), grouped);
        return doc;
    }

    /// <summary>Opens the Grasshopper editor with an empty canvas.</summary>
    public static GH_Canvas OpenCanvas() => Instances.ActiveCanvas = new GH_Canvas();

    public static (int Status, string Body) Post(string body, string path = "/mcp", string origin = null, string host = null)
    {
        using var request = new HttpRequestMessage(HttpMethod.Post, "http://127.0.0.1:3001" + path) { Content = new StringContent(body, Encoding.UTF8, "application/json") };
        if (origin != null) request.Headers.Add("Origin", origin);
        if (host != null) request.Headers.Host = host;
        using HttpResponseMessage response = Http.Send(request);
        return ((int)response.StatusCode, response.Content.ReadAsStringAsync().GetAwaiter().GetResult());
    }

    public static JObject Rpc(string method, object parameters = null)
    {
        var request = new JObject { ["jsonrpc"] = "2.0", ["id"] = 1, ["method"] = method };
        if (parameters != null) request["params"] = JObject.FromObject(parameters);
        return JObject.Parse(Post(request.ToString()).Body);
    }

    /// <summary>tools/call; the whole result (content, isError).</summary>
    public static JObject CallTool(string name, object arguments = null)
        => (JObject)Rpc("tools/call", new { name, arguments = arguments ?? new { } })["result"];

    /// <summary>tools/call; the text of the first content item.</summary>
    public static string ToolText(string name, object arguments = null)
        => (string)CallTool(name, arguments)["content"][0]["text"];
}

[CollectionDefinition("Rhino")]
public sealed class RhinoCollection : ICollectionFixture<RhinoSession> { }
