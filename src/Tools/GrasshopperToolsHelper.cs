/*
 * Shared helpers for the Grasshopper tools: locating the active document, the message used when
 * there is none, and the test for core-library component proxies.
 */
using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Special;

namespace RhinoAiMCP.Tools;

internal static class GrasshopperToolsHelper
{
    public static GH_Document? GetActiveDocument()
    {
        return Instances.ActiveCanvas?.Document;
    }

    public static string NoActiveDocumentMessage()
    {
        return
            "No active Grasshopper definition was found. " +
            "Open Grasshopper and load or create a definition " +
            "before using this tool.";
    }

    /// <summary>
    /// Accepts a proxy only when it is non-obsolete and SDK-compliant and its library GUID resolves
    /// to an assembly marked as core; any exception during the lookup yields false.
    /// </summary>
    public static bool IsNativeProxy(IGH_ObjectProxy proxy)
    {
        if (proxy == null || proxy.Obsolete || !proxy.SDKCompliant)
        {
            return false;
        }

        try
        {
            GH_ComponentServer? server =
                Instances.ComponentServer;

            if (server == null)
            {
                return false;
            }

            GH_AssemblyInfo assembly =
                server.FindAssembly(proxy.LibraryGuid);

            return assembly != null &&
                   assembly.IsCoreLibrary;
        }
        catch
        {
            return false;
        }
    }
}
