/*
 * Inspects the active Grasshopper document and reports which .NET assemblies define its objects.
 * Canvas objects are grouped by the assembly of their runtime type, and each group is classed as
 * native or external, either from its assembly name or from the component server's core-library
 * flag. The grouped list is sorted native first and then by name, and then written out as a
 * plain-text report. When nothing external is found, the report stops after the summary.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Grasshopper;
using Grasshopper.Kernel;

namespace RhinoAiMCP.Tools
{
    /// <summary>
    /// Reports every .NET assembly represented by the components currently on
    /// the active Grasshopper canvas. This lets AI clients both discover and
    /// explicitly declare which native or third-party libraries a definition depends on.
    /// </summary>
    internal static class GhGetDocumentDependencies
    {
        /// <summary>
        /// Exact names are matched here ignoring case. IsNativeAssembly also accepts any name with
        /// a System. or Microsoft. prefix.
        /// </summary>
        private static readonly HashSet<string> NativeAssemblyNames =
            new HashSet<string>(StringComparer.OrdinalIgnoreCase)
            {
                "Grasshopper",
                "RhinoCommon",
                "GH_IO",
                "System",
                "System.Core",
                "mscorlib",
                "netstandard"
            };

        /// <summary>
        /// One entry per distinct assembly full name, with the canvas objects whose types come from
        /// that assembly.
        /// </summary>
        private sealed class DependencyInfo
        {
            public string AssemblyName { get; set; }
            public string Version { get; set; }
            public string Location { get; set; }
            public bool IsNative { get; set; }
            public List<IGH_DocumentObject> Objects { get; set; }
        }

        public static Task<string> GetDocumentDependencies(JObject args)
        {
            return RhinoThread.Run(() =>
            {
                var doc = GrasshopperToolsHelper.GetActiveDocument();
                if (doc == null) return GrasshopperToolsHelper.NoActiveDocumentMessage();

                // Grouping uses the full name, which includes the version, so two versions of the
                // same library appear as separate entries.
                var dependencies = doc.Objects
                    .Where(obj => obj != null)
                    .Select(obj => new { Object = obj, Assembly = obj.GetType().Assembly })
                    .GroupBy(item => item.Assembly.FullName)
                    .Select(group =>
                    {
                        var assembly = group.First().Assembly;
                        var assemblyName = assembly.GetName();

                        return new DependencyInfo
                        {
                            AssemblyName = assemblyName.Name ?? "Unknown",
                            Version = assemblyName.Version?.ToString() ?? "Unknown",
                            Location = GetAssemblyLocation(assembly),
                            IsNative = IsNativeAssembly(assemblyName.Name) || group.All(item => IsCoreLibraryObject(item.Object)),
                            Objects = group.Select(item => item.Object)
                                           .OrderBy(obj => obj.Name)
                                           .ToList()
                        };
                    })
                    .OrderBy(dependency => !dependency.IsNative ? 1 : 0)
                    .ThenBy(dependency => dependency.AssemblyName)
                    .ToList();

                var externalDependencies = dependencies
                    .Where(dependency => !dependency.IsNative)
                    .ToList();

                var sb = new StringBuilder();
                sb.AppendLine("GRASSHOPPER DOCUMENT DEPENDENCY REPORT");
                sb.AppendLine($"Document: {doc.DisplayName}");
                sb.AppendLine($"Mode: {(externalDependencies.Count == 0 ? "native_only" : "external_plugins_detected")}");
                sb.AppendLine($"Assemblies used: {dependencies.Count}");
                sb.AppendLine($"External plugin assemblies: {externalDependencies.Count}");
                sb.AppendLine();

                // With no external assemblies the native list is not printed, and the report ends
                // here.
                if (externalDependencies.Count == 0)
                {
                    sb.AppendLine("This definition appears to use only native Grasshopper/Rhino components.");
                    sb.AppendLine("Portable status: native_only (no detected third-party component assemblies).");
                    return sb.ToString();
                }

                sb.AppendLine("EXTERNAL PLUGIN DEPENDENCIES");
                foreach (var dependency in externalDependencies)
                {
                    sb.AppendLine($"- {dependency.AssemblyName} v{dependency.Version} | " +
                                  $"Components on canvas: {dependency.Objects.Count}");

                    if (!string.IsNullOrWhiteSpace(dependency.Location))
                    {
                        sb.AppendLine($"  Location: {dependency.Location}");
                    }

                    // At most 30 objects are listed per assembly; for example, 45 objects give 30
                    // lines plus "15 additional objects omitted".
                    foreach (var obj in dependency.Objects.Take(30))
                    {
                        string componentLabel = string.IsNullOrWhiteSpace(obj.NickName)
                            ? obj.Name
                            : obj.NickName;

                        sb.AppendLine($"  - {componentLabel} | Type: {obj.GetType().FullName} | " +
                                      $"ID: {obj.InstanceGuid}");
                    }

                    if (dependency.Objects.Count > 30)
                    {
                        sb.AppendLine($"  - ... {dependency.Objects.Count - 30} additional objects omitted.");
                    }

                    sb.AppendLine();
                }

                sb.AppendLine("NATIVE / CORE ASSEMBLIES");
                foreach (var dependency in dependencies.Where(dependency => dependency.IsNative))
                {
                    sb.AppendLine($"- {dependency.AssemblyName} v{dependency.Version} | " +
                                  $"Objects on canvas: {dependency.Objects.Count}");
                }

                sb.AppendLine();
                sb.AppendLine("Recommendation: keep new generated definitions native_only unless the user explicitly approves each external dependency.");

                return sb.ToString();
            });
        }

        private static bool IsNativeAssembly(string assemblyName)
        {
            // A blank name is never native, so such a group can only become native through the
            // core-library check.
            if (string.IsNullOrWhiteSpace(assemblyName)) return false;
            if (NativeAssemblyNames.Contains(assemblyName)) return true;

            // The dot in the prefix means a name such as "SystemTools" does not match, while
            // "System" itself is already in the set.
            return assemblyName.StartsWith("System.", StringComparison.OrdinalIgnoreCase)
                || assemblyName.StartsWith("Microsoft.", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Grasshopper's bundled components (curves, maths, vectors...) live in component libraries of
        /// their own, which the component server flags as core libraries.
        /// </summary>
        private static bool IsCoreLibraryObject(IGH_DocumentObject obj)
        {
            GH_ComponentServer server = Instances.ComponentServer;
            // Each object triggers a linear scan of all proxies. A missing server or an unmatched
            // ComponentGuid makes the object non-core.
            IGH_ObjectProxy proxy = server?.ObjectProxies.FirstOrDefault(candidate => candidate.Guid == obj.ComponentGuid);
            // A library Guid that FindAssembly cannot resolve gives null, which compares as not
            // core.
            return proxy != null && server.FindAssembly(proxy.LibraryGuid)?.IsCoreLibrary == true;
        }

        private static string GetAssemblyLocation(Assembly assembly)
        {
            try
            {
                // An empty Location, or any exception while reading or normalizing it, yields
                // null, and the report then omits the Location line.
                return string.IsNullOrWhiteSpace(assembly.Location) ? null : Path.GetFullPath(assembly.Location);
            }
            catch
            {
                return null;
            }
        }
    }
}
