using Rhino;
using Rhino.Commands;
using Rhino.Geometry;
using Rhino.PlugIns;
using Rhino.UI;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Net.Sockets;

namespace RhinoAiMCP
{
    /// <summary>
    /// Rhino plugin entry point. Loaded once per Rhino session; owns the static
    /// <see cref="Instance"/> reference.
    /// </summary>
    public class RhinoAiMCPPlugin : PlugIn
    {
        public RhinoAiMCPPlugin()
        {
            // Set in the constructor so Instance is available as soon as Rhino creates the plugin,
            // before any command runs.
            Instance = this;
        }

        public static RhinoAiMCPPlugin Instance { get; private set; }
    }
}
