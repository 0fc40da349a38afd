/*
 * Drives the JSON-RPC side of the MCP server over raw HTTP: the tool and prompt lists, the
 * initialize and ping replies, notifications, and requests refused by method, path, body, origin
 * or host. Rpc always sends id 1 and parses the reply, so those tests check the result or error
 * member. Post is called directly where the status code or an unparsed body matters.
 */
using Newtonsoft.Json.Linq;
using Xunit;
using static RhinoAiMCP.Tests.RhinoSession;

namespace RhinoAiMCP.Tests;

/// <summary>The MCP protocol over HTTP: the lists, the replies and the error paths.</summary>
[Collection("Rhino")]
public class ServerTests
{
    [Fact]
    public void ToolsListNamesTheThirteenTools()
    {
        var tools = (JArray)Rpc("tools/list")["result"]["tools"];

        // Thirteen is the full tool count, and rhinoceros_operator's schema must name script as
        // its first required argument.
        Assert.Equal(13, tools.Count);
        Assert.Contains(tools, tool => (string)tool["name"] == "rhinoceros_operator" && tool["inputSchema"]["required"][0].ToString() == "script");
    }

    [Fact]
    public void InitializeAndPingAnswer()
    {
        JObject initialize = Rpc("initialize");
        // initialize is sent with no params and must still report this protocol version and
        // advertise both tools and prompts.
        Assert.Equal("2025-03-26", (string)initialize["result"]["protocolVersion"]);
        Assert.NotNull(initialize["result"]["capabilities"]["tools"]);
        Assert.NotNull(initialize["result"]["capabilities"]["prompts"]);
        Assert.Equal("RhinoAiMCP", (string)initialize["result"]["serverInfo"]["name"]);

        JObject ping = Rpc("ping");
        Assert.Equal(1, (int)ping["id"]);
        // ping echoes the request id and answers with an empty result object.
        Assert.Empty((JObject)ping["result"]);
    }

    [Fact]
    public void ANotificationIsAcceptedWithNoBody()
    {
        // A message without an id is a notification: the server answers 202 with an empty body
        // instead of a JSON-RPC reply.
        Assert.Equal((202, ""), Post("{\"jsonrpc\":\"2.0\",\"method\":\"notifications/initialized\"}"));
    }

    [Fact]
    public void AnUnknownMethodIsAnError()
    {
        // -32601 is the JSON-RPC code for a method that doesn't exist.
        Assert.Equal(-32601, (int)Rpc("tools/remove")["error"]["code"]);
    }

    [Fact]
    public void AnUnknownToolAnswersInTheShapeOfEveryToolReply()
    {
        JObject result = CallTool("no_such_tool");

        // An unknown tool name still gets an ordinary result with exactly content and isError, in
        // that order, not a JSON-RPC error.
        Assert.Equal(new[] { "content", "isError" }, result.Properties().Select(p => p.Name));
        Assert.True((bool)result["isError"]);
        Assert.Equal("Unknown tool: 'no_such_tool'.", (string)result["content"][0]["text"]);
    }

    [Fact]
    public void BadRequestsAreRefused()
    {
        // Only /mcp is served; a valid ping sent elsewhere gets 404.
        Assert.Equal(404, Post("{\"jsonrpc\":\"2.0\",\"id\":1,\"method\":\"ping\"}", "/other").Status);

        var empty = Post("");
        // An empty body and truncated JSON both get status 400 with the JSON-RPC parse error code
        // -32700.
        Assert.Equal(400, empty.Status);
        Assert.Equal(-32700, (int)JObject.Parse(empty.Body)["error"]["code"]);

        var invalid = Post("{\"jsonrpc\":");
        Assert.Equal(400, invalid.Status);
        Assert.Equal(-32700, (int)JObject.Parse(invalid.Body)["error"]["code"]);
    }

    [Fact]
    public void OnlyPagesAndNamesOfThisMachineAreServed()
    {
        const string ping = "{\"jsonrpc\":\"2.0\",\"id\":1,\"method\":\"ping\"}";
        // A local origin is accepted, a foreign origin is refused with 403, and so is a foreign
        // Host header sent without any Origin.
        Assert.Equal(200, Post(ping, origin: "http://localhost:6274").Status);
        Assert.Equal(403, Post(ping, origin: "https://example.com").Status);
        Assert.Equal(403, Post(ping, host: "example.com:3001").Status);
    }

    [Fact]
    public void PromptsAreListedAndGivenAsUserMessages()
    {
        var prompts = ((JArray)Rpc("prompts/list")["result"]["prompts"]).Select(p => (string)p["name"]);
        // Exactly two prompts are listed, in this order.
        Assert.Equal(new[] { "modeling_rhinoceros", "working_with_grasshopper" }, prompts);

        foreach (var (name, opening) in new[] { ("modeling_rhinoceros", "You are operating Rhinoceros 3D"), ("working_with_grasshopper", "When working with Grasshopper") })
        {
            // Each prompt comes back as a single user message whose text, once trimmed, opens with
            // the given phrase.
            JToken message = Rpc("prompts/get", new { name })["result"]["messages"].Single();
            Assert.Equal("user", (string)message["role"]);
            Assert.Equal("text", (string)message["content"]["type"]);
            Assert.StartsWith(opening, ((string)message["content"]["text"]).Trim());
        }

        // An unknown prompt is not a JSON-RPC error: the result's description says so.
        Assert.Equal("Unknown prompt.", (string)Rpc("prompts/get", new { name = "nope" })["result"]["description"]);
    }
}
