/*
 * Lists the core Grasshopper component types registered with the component server as a text
 * catalog, optionally narrowed by a search string. Proxies are filtered to visible, non-obsolete
 * core ones and matched against the search. They are then sorted by category, subcategory and
 * name, and printed under a header for each category pair.
 */
using Grasshopper;
using Grasshopper.Kernel;
using Newtonsoft.Json.Linq;
using RhinoAiMCP.Mcp;
using System.Text;

namespace RhinoAiMCP.Tools;

internal static class GhListNativeComponents
{
    public static Task<string> ListNativeComponents(JObject args)
    {
        // The "filter" argument is used as a plain substring, not a pattern.
        string? search = McpJsonHelpers.GetString(args, "filter");

        return RhinoThread.Run(() =>
        {
            // Drops null, obsolete and hidden proxies, then keeps those that IsNativeProxy ties to
            // a core library.
            List<IGH_ObjectProxy> proxies = Instances.ComponentServer.ObjectProxies
                .Where(proxy => proxy != null)
                .Where(proxy => !proxy.Obsolete)
                .Where(proxy => proxy.Exposure != GH_Exposure.hidden)
                .Where(GrasshopperToolsHelper.IsNativeProxy)
                .ToList();

            if (!string.IsNullOrWhiteSpace(search))
            {
                // A proxy is kept when the search text appears, ignoring case, in its name,
                // nickname, category or subcategory.
                proxies = proxies
                    .Where(proxy =>
                        proxy.Desc.Name.IndexOf(search, StringComparison.OrdinalIgnoreCase) >= 0 ||
                        proxy.Desc.NickName.IndexOf(search, StringComparison.OrdinalIgnoreCase) >= 0 ||
                        proxy.Desc.Category.IndexOf(search, StringComparison.OrdinalIgnoreCase) >= 0 ||
                        proxy.Desc.SubCategory.IndexOf(search, StringComparison.OrdinalIgnoreCase) >= 0)
                    .ToList();
            }

            // The empty-result message echoes the search when one was given.
            if (proxies.Count == 0)
            {
                string requestedText = string.IsNullOrWhiteSpace(search)
                    ? string.Empty
                    : $" matching '{search}'";

                return $"No native Grasshopper components were found{requestedText}.";
            }

            // This sort lets the loop below print each category header once, since equal category
            // pairs end up adjacent.
            List<IGH_ObjectProxy> orderedProxies = proxies
                .OrderBy(proxy => proxy.Desc.Category)
                .ThenBy(proxy => proxy.Desc.SubCategory)
                .ThenBy(proxy => proxy.Desc.Name)
                .ToList();

            StringBuilder result = new StringBuilder();

            result.AppendLine("NATIVE GRASSHOPPER COMPONENT CATALOG");
            result.AppendLine(
                $"Total native components" +
                $"{(string.IsNullOrWhiteSpace(search) ? string.Empty : $" matching '{search}'")}: " +
                $"{orderedProxies.Count}");
            result.AppendLine();

            result.AppendLine(
                "Use the exact 'Name' value below when creating a definition with gh_create_native_definition.");
            result.AppendLine();

            // Starts as null so the first proxy always prints a header.
            string? currentCategory = null;

            foreach (IGH_ObjectProxy proxy in orderedProxies)
            {
                string category =
                    $"{proxy.Desc.Category}/{proxy.Desc.SubCategory}";

                // A new "[Category/SubCategory]" line is written only when the pair differs from
                // the previous proxy's, compared exactly.
                if (!string.Equals(
                        currentCategory,
                        category,
                        StringComparison.Ordinal))
                {
                    currentCategory = category;
                    result.AppendLine($"[{category}]");
                }

                result.AppendLine(
                    $"- Name: {proxy.Desc.Name} | " +
                    $"NickName: {proxy.Desc.NickName} | " +
                    $"Type: {proxy.Type.FullName} | " +
                    $"GUID: {proxy.Guid}");
            }

            return result.ToString();
        });
    }
}
