// Stand-in for Rhino 8's Grasshopper (part of the host program, not rebuilt): the editor's global state,
// the canvas and the servers. It holds no catalog of Grasshopper's own components: the catalog is what
// the libraries the host loads hold.
using System.Collections;
using System.Collections.Generic;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;

namespace Grasshopper
{
    public static class Instances
    {
        /// <summary>Null until the host opens the editor.</summary>
        public static GH_Canvas ActiveCanvas { get; set; }
        public static GH_ComponentServer ComponentServer { get; } = new GH_ComponentServer();
        public static GH_DocumentServer DocumentServer { get; } = new GH_DocumentServer();
    }
}

namespace Grasshopper.GUI.Canvas
{
    public class GH_Canvas
    {
        public GH_Document Document { get; set; }

        public void Refresh() { }
    }
}

namespace Grasshopper.Kernel
{
    public class GH_DocumentServer : IEnumerable<GH_Document>
    {
        private readonly List<GH_Document> _documents = new List<GH_Document>();

        public void AddDocument(GH_Document document) => _documents.Add(document);

        public IEnumerator<GH_Document> GetEnumerator() => _documents.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
