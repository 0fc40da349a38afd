// Stand-in for Rhino 8's Grasshopper (part of the host program): a definition and its solution.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace Grasshopper.Kernel
{
    /// <summary>
    /// GH_ProcessStep keeps the stub's three solution states; NewSolution only ever sets Process
    /// and then PostProcess.
    /// </summary>
    public enum GH_ProcessStep { PreProcess, Process, PostProcess }

    public class GH_Document
    {
        private readonly List<IGH_DocumentObject> _objects = new List<IGH_DocumentObject>();

        public IReadOnlyList<IGH_DocumentObject> Objects => _objects;
        public int ObjectCount => _objects.Count;
        public Guid DocumentID { get; } = Guid.NewGuid();
        public string FilePath { get; set; }
        public bool IsFilePathDefined => !string.IsNullOrEmpty(FilePath);
        public string DisplayName => IsFilePathDefined ? Path.GetFileNameWithoutExtension(FilePath) : "unnamed";
        public bool IsModified { get; set; }
        public bool Enabled { get; set; } = true;
        public GH_ProcessStep SolutionState { get; private set; } = GH_ProcessStep.PreProcess;
        public TimeSpan SolutionSpan { get; private set; }
        public int SelectedCount => _objects.Count(obj => obj.Attributes?.Selected == true);

        public bool AddObject(IGH_DocumentObject docObject, bool update)
        {
            if (docObject.Attributes == null) docObject.CreateAttributes();
            _objects.Add(docObject);
            IsModified = true;
            return true;
        }

        public List<IGH_ActiveObject> ActiveObjects() => _objects.OfType<IGH_ActiveObject>().ToList();

        /// <summary>Clears each active object's runtime messages, then computes it.</summary>
        public void NewSolution(bool expireAllObjects)
        {
            var timer = Stopwatch.StartNew();
            SolutionState = GH_ProcessStep.Process;
            // The expireAllObjects argument is ignored here, and every active object is recomputed
            // in insertion order. Grasshopper expires all objects only when that flag is true and
            // solves in dependency order.
            foreach (IGH_ActiveObject activeObject in ActiveObjects())
            {
                activeObject.ClearRuntimeMessages();
                activeObject.ComputeData();
            }
            SolutionSpan = timer.Elapsed;
            SolutionState = GH_ProcessStep.PostProcess;
        }
    }
}
