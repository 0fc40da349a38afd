// Stand-in for Rhino 8's Grasshopper (part of the host program): the component server, which holds a
// proxy for each document object of the component libraries the host loaded.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Grasshopper.Kernel
{
    public class GH_AssemblyInfo
    {
        internal GH_AssemblyInfo(bool isCoreLibrary) { IsCoreLibrary = isCoreLibrary; }

        public Guid Id { get; } = Guid.NewGuid();
        public bool IsCoreLibrary { get; }
    }

    public interface IGH_ObjectProxy
    {
        IGH_InstanceDescription Desc { get; }
        Guid Guid { get; }
        Type Type { get; }
        Guid LibraryGuid { get; }
        GH_Exposure Exposure { get; }
        bool Obsolete { get; }
        bool SDKCompliant { get; }
    }

    public class GH_ComponentServer
    {
        private readonly List<GH_AssemblyInfo> _libraries = new List<GH_AssemblyInfo>();
        private readonly List<IGH_ObjectProxy> _proxies = new List<IGH_ObjectProxy>();

        public IEnumerable<IGH_ObjectProxy> ObjectProxies => _proxies;

        /// <summary>
        /// Loads a component library, as Grasshopper does with each .gha at start: one proxy for each of
        /// its document-object types (each with a parameterless constructor), taken from an instance.
        /// </summary>
        public GH_AssemblyInfo LoadLibrary(IEnumerable<Type> objectTypes, bool isCoreLibrary)
        {
            var library = new GH_AssemblyInfo(isCoreLibrary);
            _libraries.Add(library);
            foreach (Type type in objectTypes)
                _proxies.Add(new ObjectProxy((IGH_DocumentObject)Activator.CreateInstance(type), library.Id));
            return library;
        }

        public GH_AssemblyInfo FindAssembly(Guid id) => _libraries.FirstOrDefault(library => library.Id == id);

        /// <summary>A new instance of the type of the proxy with that component Guid; null when none has it.</summary>
        public IGH_DocumentObject EmitObject(Guid id)
        {
            IGH_ObjectProxy proxy = _proxies.FirstOrDefault(candidate => candidate.Guid == id);
            return proxy == null ? null : (IGH_DocumentObject)Activator.CreateInstance(proxy.Type);
        }

        private sealed class ObjectProxy : IGH_ObjectProxy
        {
            private readonly IGH_DocumentObject _sample;

            public ObjectProxy(IGH_DocumentObject sample, Guid libraryGuid)
            {
                _sample = sample;
                LibraryGuid = libraryGuid;
            }

            public IGH_InstanceDescription Desc => _sample;
            public Guid Guid => _sample.ComponentGuid;
            public Type Type => _sample.GetType();
            public Guid LibraryGuid { get; }
            public GH_Exposure Exposure => _sample.Exposure;
            public bool Obsolete => _sample.Obsolete;
            public bool SDKCompliant => true;
        }
    }
}
