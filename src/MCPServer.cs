/*
 * Serves JSON-RPC messages for MCP clients over a minimal HTTP/1.1 endpoint on the loopback
 * interface, one request per connection. Start opens the listener and runs AcceptLoopAsync on the
 * thread pool. Each accepted socket gets its own HandleClientAsync task, which parses the request
 * with ReadHttpRequestAsync and checks Origin, Host, method and path. It then passes the JSON body
 * to HandleJsonRpcAsync and writes the result with WriteHttpResponseAsync before closing. Tool and
 * prompt methods are forwarded to McpRequestRouter. Stop cancels the shared token and stops the
 * listener, which ends the accept loop, and Cleanup clears the fields so Start can run again.
 */
using System;
using System.IO;
using System.Net.Sockets;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Rhino;
using RhinoAiMCP.Mcp;

namespace RhinoAiMCP
{
    /// <summary>
    /// Holds the listener, its cancellation source and the accept task. Start sets all three
    /// together and Cleanup clears them together. A non-null listener is what marks the server as
    /// running.
    /// </summary>
    public class MCPServer
    {
        /// <summary>
        /// Fixed port. If it is already bound, Start logs the error and resets.
        /// </summary>
        private const int Port = 3001;
        /// <summary>
        /// Sent both in the initialize result and in every response header.
        /// </summary>
        private const string ProtocolVersion = "2025-03-26";

        private TcpListener _listener;
        private CancellationTokenSource _cancellation;
        private Task _acceptTask;

        public void Start()
        {
            // A second Start while the server is running only logs; it does not open another
            // listener.
            if (_listener != null)
            {
                RhinoApp.WriteLine("\uD83D\uDD01 MCP server is already running.");
                return;
            }

            try
            {
                _cancellation = new CancellationTokenSource();
                // Binding to IPAddress.Loopback accepts connections from this machine only.
                _listener = new TcpListener(IPAddress.Loopback, Port);
                _listener.Start();
                // The token captured here is the one Stop cancels, and every client task receives
                // it too.
                _acceptTask = Task.Run(() => AcceptLoopAsync(_cancellation.Token));
                RhinoApp.WriteLine($"\uD83D\uDE80 RhinoAiMCP server started: http://127.0.0.1:{Port}/mcp");
            }
            catch (Exception ex)
            {
                RhinoApp.WriteLine("❌ Could not start MCP server: " + ex.Message);
                // Resets the fields so a failed start, such as when the port is in use, can be
                // retried.
                Cleanup();
            }
        }

        public void Stop()
        {
            try
            {
                if (_listener == null) return;
                // Cancelling alone does not interrupt the pending accept. Stopping the listener
                // makes that accept throw, which ends the loop.
                _cancellation?.Cancel();
                _listener.Stop();
                // Waits at most two seconds for the loop to exit; client tasks already running are
                // not awaited.
                _acceptTask?.Wait(TimeSpan.FromSeconds(2));
                RhinoApp.WriteLine("\uD83D\uDED1 MCP server stopped.");
            }
            catch (Exception ex)
            {
                RhinoApp.WriteLine("⚠\uFE0F Error stopping MCP server: " + ex.Message);
            }
            finally
            {
                // Runs even if stopping threw, so the server is marked stopped afterwards.
                Cleanup();
            }
        }

        private async Task AcceptLoopAsync(CancellationToken cancellationToken)
        {
            while (!cancellationToken.IsCancellationRequested)
            {
                try
                {
                    TcpClient client = await _listener.AcceptTcpClientAsync();
                    // Client tasks are started and not awaited, so a slow client does not block
                    // the next accept.
                    _ = Task.Run(() => HandleClientAsync(client, cancellationToken));
                }
                catch (ObjectDisposedException)
                {
                    break;
                }
                catch (SocketException)
                {
                    break;
                }
                catch (Exception ex)
                {
                    // Other accept errors keep the loop running, and they are only logged when no
                    // stop is pending.
                    if (!cancellationToken.IsCancellationRequested)
                        RhinoApp.WriteLine("❌ MCP accept error: " + ex.Message);
                }
            }
        }

        // A connection that sends no request line is only logged, not answered.
        private async Task HandleClientAsync(TcpClient client, CancellationToken cancellationToken)
        {
            // Disposing the client and its stream after the single response matches the
            // Connection: close header.
            using (client)
            using (NetworkStream stream = client.GetStream())
            {
                (string Method, string Path, string Body, string Origin, string Host) request;
                try
                {
                    request = await ReadHttpRequestAsync(stream);
                }
                catch (ConnectionProbeException)
                {
                    // An empty first request line is logged as a connect event rather than as an
                    // error.
                    string remote = client.Client?.RemoteEndPoint?.ToString() ?? "unknown";
                    RhinoApp.WriteLine("\uD83D\uDD0C MCP client connected from " + remote + ".");
                    return;
                }
                catch (Exception ex)
                {
                    RhinoApp.WriteLine("❌ MCP request read error: " + ex.Message);
                    return;
                }

                try
                {
                    // A browser page may post here across origins, and a rebound DNS name may point
                    // here: only requests from this machine's pages and names are served.
                    if (!IsLoopback(request.Origin) || !IsLoopback(request.Host == null ? null : "http://" + request.Host))
                    {
                        await WriteHttpResponseAsync(stream, 403, new
                        {
                            jsonrpc = "2.0",
                            error = new { code = -32600, message = "Origin or Host not allowed." },
                            id = (object)null
                        });
                        return;
                    }

                    // Method matching is exact and case-sensitive, while path matching ignores
                    // case and trailing slashes. So /mcp, /MCP and /mcp/ match, but /mcp?x=1 does
                    // not and gets 404.
                    if (request.Method != "POST" || !request.Path.TrimEnd('/').Equals("/mcp", StringComparison.OrdinalIgnoreCase))
                    {
                        await WriteHttpResponseAsync(stream, 404, new
                        {
                            jsonrpc = "2.0",
                            error = new { code = -32601, message = "MCP endpoint not found." },
                            id = (object)null
                        });
                        return;
                    }

                    // -32700 is JSON-RPC's parse-error code.
                    if (string.IsNullOrWhiteSpace(request.Body))
                    {
                        await WriteHttpResponseAsync(stream, 400, new
                        {
                            jsonrpc = "2.0",
                            error = new { code = -32700, message = "Empty JSON-RPC request." },
                            id = (object)null
                        });
                        return;
                    }

                    // A malformed body or a top-level array makes JObject.Parse throw a
                    // JsonException, which the catch below turns into a 400.
                    var requestObject = JObject.Parse(request.Body);
                    object response = await HandleJsonRpcAsync(requestObject);
                    // A null response means the message needs no reply, so a 202 with an empty
                    // body acknowledges it.
                    if (response == null)
                    {
                        await WriteHttpResponseAsync(stream, 202, null);
                        return;
                    }

                    await WriteHttpResponseAsync(stream, 200, response);
                }
                catch (JsonException ex)
                {
                    await WriteHttpResponseAsync(stream, 400, new
                    {
                        jsonrpc = "2.0",
                        error = new { code = -32700, message = "Invalid JSON: " + ex.Message },
                        id = (object)null
                    });
                }
                catch (Exception ex)
                {
                    // Logged and answered with a generic 500. The inner catch swallows a second
                    // failure if the connection is already broken.
                    RhinoApp.WriteLine("❌ MCP request error: " + ex.Message);
                    try
                    {
                        await WriteHttpResponseAsync(stream, 500, new
                        {
                            jsonrpc = "2.0",
                            error = new { code = -32603, message = "Internal MCP server error." },
                            id = (object)null
                        });
                    }
                    catch
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Reads the request line, then headers up to the blank line, then Content-Length bytes of
        /// body. Only Content-Length, Origin and Host are kept; when a header repeats, the last
        /// occurrence wins.
        /// </summary>
        private static async Task<(string Method, string Path, string Body, string Origin, string Host)> ReadHttpRequestAsync(NetworkStream stream)
        {
            // Latin1 maps every byte to one char, so Content-Length (in bytes) matches the char count.
            var reader = new StreamReader(stream, Encoding.Latin1, detectEncodingFromByteOrderMarks: false, bufferSize: 4096, leaveOpen: true);
            string requestLine = await reader.ReadLineAsync();
            // ReadLineAsync returns null for a connection closed before sending anything. That
            // case and a blank first line both raise the probe exception.
            if (string.IsNullOrWhiteSpace(requestLine))
                throw new ConnectionProbeException();

            // For example, "POST /mcp HTTP/1.1" gives method POST and path /mcp. A line without
            // spaces becomes the method, and the path defaults to "/".
            string[] firstLine = requestLine.Split(' ');
            string method = firstLine.Length > 0 ? firstLine[0] : "";
            string path = firstLine.Length > 1 ? firstLine[1] : "/";

            int contentLength = 0;
            string origin = null, host = null;
            string line;
            // The loop stops at the blank line that ends the headers, or at end of stream.
            while (!string.IsNullOrEmpty(line = await reader.ReadLineAsync()))
            {
                int colon = line.IndexOf(':');
                // Lines with no colon, or with a colon as the first character, are skipped.
                if (colon <= 0)
                    continue;

                string name = line.Substring(0, colon).Trim();
                string value = line.Substring(colon + 1).Trim();
                // TryParse sets contentLength to 0 when the value doesn't parse, so the body is
                // then skipped and the request gets the empty-body 400.
                if (string.Equals(name, "Content-Length", StringComparison.OrdinalIgnoreCase))
                    int.TryParse(value, out contentLength);
                else if (string.Equals(name, "Origin", StringComparison.OrdinalIgnoreCase))
                    origin = value;
                else if (string.Equals(name, "Host", StringComparison.OrdinalIgnoreCase))
                    host = value;
            }

            string body = "";
            if (contentLength > 0)
            {
                var builder = new StringBuilder();
                // The buffer holds at most 4096 chars. A 10000-byte body is therefore read in
                // requests for at most 4096, 4096 and 1808 chars.
                var buffer = new char[Math.Min(contentLength, 4096)];
                int read = 0;
                while (read < contentLength)
                {
                    int count = await reader.ReadAsync(buffer, 0, Math.Min(buffer.Length, contentLength - read));
                    // A closed stream ends the read early, and the body keeps only what arrived.
                    if (count == 0)
                        break;
                    builder.Append(buffer, 0, count);
                    read += count;
                }
                // Latin1 turns the chars back into the exact received bytes, which are then
                // decoded as UTF-8. For example, an é sent as two bytes arrives as two chars and
                // becomes one char here.
                body = Encoding.UTF8.GetString(Encoding.Latin1.GetBytes(builder.ToString()));
            }

            return (method, path, body, origin, host);
        }

        // Clients that are not browsers send no Origin; a missing header is allowed.
        private static bool IsLoopback(string url)
        {
            // uri.IsLoopback is true for localhost and loopback IP addresses. A present value that
            // is not an absolute URI, such as the origin "null", returns false.
            return url == null || (Uri.TryCreate(url, UriKind.Absolute, out Uri uri) && uri.IsLoopback);
        }

        private static async Task WriteHttpResponseAsync(NetworkStream stream, int statusCode, object payload)
        {
            // Codes outside the table fall back to the text OK; every caller in this class passes
            // one of the listed codes.
            string statusText = statusCode switch
            {
                200 => "OK",
                202 => "Accepted",
                400 => "Bad Request",
                403 => "Forbidden",
                404 => "Not Found",
                500 => "Internal Server Error",
                _ => "OK"
            };
            // A null payload gives a zero-length body, which the 202 acknowledgement uses.
            byte[] jsonBytes = payload == null
                ? Array.Empty<byte>()
                : Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(payload));

            var responseHeader = new StringBuilder();
            responseHeader.Append($"HTTP/1.1 {statusCode} {statusText}\r\n");
            responseHeader.Append("Content-Type: application/json; charset=utf-8\r\n");
            // Content-Length counts UTF-8 bytes, not string characters, so a non-ASCII message
            // still has the right length.
            responseHeader.Append($"Content-Length: {jsonBytes.Length}\r\n");
            responseHeader.Append("MCP-Protocol-Version: " + ProtocolVersion + "\r\n");
            responseHeader.Append("Access-Control-Allow-Origin: *\r\n");
            responseHeader.Append("Connection: close\r\n");
            responseHeader.Append("\r\n");

            // ASCII is sufficient here because every header part, including the protocol version,
            // is ASCII.
            byte[] headerBytes = Encoding.ASCII.GetBytes(responseHeader.ToString());
            await stream.WriteAsync(headerBytes, 0, headerBytes.Length);
            if (jsonBytes.Length > 0)
                await stream.WriteAsync(jsonBytes, 0, jsonBytes.Length);
            await stream.FlushAsync();
        }

        /// <summary>
        /// Returns the response object, or null when nothing must be sent back. The version and
        /// method checks return errors even for notifications, with a null id when none was given.
        /// </summary>
        private async Task<object> HandleJsonRpcAsync(JObject request)
        {
            object id = GetRequestId(request);
            if (request["jsonrpc"]?.Value<string>() != "2.0")
                return CreateError(id, -32600, "Expected JSON-RPC version 2.0.");

            string method = request["method"]?.Value<string>();
            if (string.IsNullOrWhiteSpace(method))
                return CreateError(id, -32600, "JSON-RPC method is required.");

            // A message without an id member is a notification; an explicit "id": null still gets
            // a reply.
            bool isNotification = request["id"] == null;
            // If params is absent or is not an object, for example an array, null is passed on.
            var parameters = request["params"] as JObject;

            switch (method)
            {
                case "initialize":
                    RhinoApp.WriteLine("✅ MCP client initialized successfully.");
                    return CreateSuccess(id, new
                    {
                        protocolVersion = ProtocolVersion,
                        capabilities = new { tools = new { }, prompts = new { } },
                        serverInfo = new { name = "RhinoAiMCP", version = "2.0.0" },
                        instructions = "Use get_scene before modifying Rhino geometry. Run all Rhino operations through the available tools."
                    });

                // The client's post-initialize notification needs no reply, so null leads to a
                // 202.
                case "notifications/initialized":
                    return null;

                case "ping":
                    return isNotification ? null : CreateSuccess(id, new { });

                case "tools/list":
                    // Router results are wrapped as they are returned. Router exceptions escape to
                    // HandleClientAsync, which answers 500, or 400 for a JsonException.
                    return CreateSuccess(id, McpRequestRouter.HandleToolsList());

                case "tools/call":
                    return CreateSuccess(id, await McpRequestRouter.HandleToolsCallAsync(parameters));

                case "prompts/list":
                    return CreateSuccess(id, McpRequestRouter.HandlePromptsList());

                case "prompts/get":
                    return CreateSuccess(id, McpRequestRouter.HandlePromptsGet(parameters));

                default:
                    // Unknown notifications are ignored silently, while unknown requests get
                    // method-not-found.
                    return isNotification ? null : CreateError(id, -32601, $"Unknown MCP method: '{method}'.");
            }
        }

        /// <summary>
        /// Keeps the id's JSON type so the reply echoes it: "a" stays a string and 7 stays the
        /// number 7. Other token types, such as objects, are echoed as their JSON text.
        /// </summary>
        private static object GetRequestId(JObject request)
        {
            JToken idToken = request["id"];
            if (idToken == null || idToken.Type == JTokenType.Null)
                return null;

            return idToken.Type switch
            {
                JTokenType.String => idToken.Value<string>(),
                JTokenType.Integer => idToken.Value<long>(),
                JTokenType.Float => idToken.Value<double>(),
                _ => idToken.ToString()
            };
        }

        private static object CreateSuccess(object id, object result)
        {
            // The anonymous object's property names become the JSON keys, and a null id is written
            // as an explicit null.
            return new { jsonrpc = "2.0", result, id };
        }

        private static object CreateError(object id, int code, string message)
        {
            return new { jsonrpc = "2.0", error = new { code, message }, id };
        }

        /// <summary>
        /// Clears the running state so Start can create a new listener. Stop stops the old listener
        /// before calling this.
        /// </summary>
        private void Cleanup()
        {
            _listener = null;
            _cancellation?.Dispose();
            _cancellation = null;
            _acceptTask = null;
        }
    }

    // Thrown when a connection sends no request line.
    internal sealed class ConnectionProbeException : Exception
    {
    }
}
