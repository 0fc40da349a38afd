using Newtonsoft.Json.Linq;
using Xunit;
using static RhinoAiMCP.Tests.RhinoSession;

namespace RhinoAiMCP.Tests;

[Collection("Rhino")]
public class ServerTests
{
    [Fact]
    public void ToolsListNamesTheThirteenTools()
    {
        var tools = (JArray)Rpc("tools/list")["result"]["tools"];

        Assert.Equal(13, tools.Count);
        Assert.Contains(tools, tool => (string)tool["name"] == "rhinoceros_operator" && tool["inputSchema"]["required"][0].ToString() == "script");
    }
}
