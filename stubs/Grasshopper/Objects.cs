// Stand-in for Rhino 8's Grasshopper (part of the host program): document objects, components and
// parameters, with abstract bases as Grasshopper has them so that a library can write a component.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace Grasshopper.Kernel
{
    public enum GH_RuntimeMessageLevel { Blank, Remark, Warning, Error }

    public enum GH_Exposure { hidden, primary, secondary, tertiary }

    public interface IGH_InstanceDescription
    {
        string Name { get; set; }
        string NickName { get; set; }
        string Description { get; set; }
        string Category { get; set; }
        string SubCategory { get; set; }
    }

    public interface IGH_Attributes
    {
        PointF Pivot { get; set; }
        bool Selected { get; set; }
    }

    public class GH_Attributes : IGH_Attributes
    {
        public PointF Pivot { get; set; }
        public bool Selected { get; set; }
    }

    public interface IGH_DocumentObject : IGH_InstanceDescription
    {
        Guid InstanceGuid { get; }
        Guid ComponentGuid { get; }
        GH_Exposure Exposure { get; }
        bool Obsolete { get; }
        IGH_Attributes Attributes { get; set; }
        void CreateAttributes();
    }

    public interface IGH_ActiveObject : IGH_DocumentObject
    {
        GH_RuntimeMessageLevel RuntimeMessageLevel { get; }
        IList<string> RuntimeMessages(GH_RuntimeMessageLevel level);
        void ClearRuntimeMessages();
        void ComputeData();
    }

    public interface IGH_Param : IGH_ActiveObject
    {
        IList<IGH_Param> Sources { get; }
        void AddSource(IGH_Param source);
    }

    public interface IGH_Component : IGH_ActiveObject
    {
        GH_ComponentParamServer Params { get; }
    }

    public class GH_ComponentParamServer
    {
        public List<IGH_Param> Input { get; } = new List<IGH_Param>();
        public List<IGH_Param> Output { get; } = new List<IGH_Param>();
    }

    public abstract class GH_DocumentObject : IGH_DocumentObject
    {
        protected GH_DocumentObject(string name, string nickname, string description, string category, string subCategory)
        {
            Name = name;
            NickName = nickname;
            Description = description;
            Category = category;
            SubCategory = subCategory;
        }

        public string Name { get; set; }
        public string NickName { get; set; }
        public string Description { get; set; }
        public string Category { get; set; }
        public string SubCategory { get; set; }
        public Guid InstanceGuid { get; } = Guid.NewGuid();
        public abstract Guid ComponentGuid { get; }
        public virtual GH_Exposure Exposure => GH_Exposure.primary;
        public virtual bool Obsolete => false;
        public IGH_Attributes Attributes { get; set; }

        /// <summary>
        /// Each object gets plain GH_Attributes with a zero pivot and not selected, unless a
        /// subclass overrides this.
        /// </summary>
        public virtual void CreateAttributes() => Attributes = new GH_Attributes();
    }

    public abstract class GH_ActiveObject : GH_DocumentObject, IGH_ActiveObject
    {
        private readonly List<(GH_RuntimeMessageLevel Level, string Text)> _messages = new List<(GH_RuntimeMessageLevel, string)>();

        protected GH_ActiveObject(string name, string nickname, string description, string category, string subCategory)
            : base(name, nickname, description, category, subCategory) { }

        /// <summary>The highest level among the object's messages.</summary>
        public GH_RuntimeMessageLevel RuntimeMessageLevel
            => _messages.Count == 0 ? GH_RuntimeMessageLevel.Blank : _messages.Max(message => message.Level);

        public void AddRuntimeMessage(GH_RuntimeMessageLevel level, string text) => _messages.Add((level, text));

        public IList<string> RuntimeMessages(GH_RuntimeMessageLevel level)
            => _messages.Where(message => message.Level == level).Select(message => message.Text).ToList();

        public void ClearRuntimeMessages() => _messages.Clear();

        public virtual void ComputeData() { }
    }

    /// <summary>
    /// Unlike Grasshopper's GH_Component, this stub declares no parameter-registration or
    /// SolveInstance members and does not override ComputeData. A component here therefore starts
    /// with empty Params lists and computes nothing unless it fills them and overrides ComputeData
    /// itself.
    /// </summary>
    public abstract class GH_Component : GH_ActiveObject, IGH_Component
    {
        protected GH_Component(string name, string nickname, string description, string category, string subCategory)
            : base(name, nickname, description, category, subCategory) { }

        public GH_ComponentParamServer Params { get; } = new GH_ComponentParamServer();
    }
}

namespace Grasshopper.Kernel.Parameters
{
    /// <summary>A parameter of any data: a component's input or output, or a parameter on the canvas alone.</summary>
    public class Param_GenericObject : GH_ActiveObject, IGH_Param
    {
        public Param_GenericObject()
            : base("Generic Data", "Generic", "Contains a collection of generic data", "Params", "Primitive") { }

        public override Guid ComponentGuid => new Guid("6a1e2f3c-0d4b-4c55-9d2e-7f10a3b8c001");

        public IList<IGH_Param> Sources { get; } = new List<IGH_Param>();

        public void AddSource(IGH_Param source) => Sources.Add(source);
    }
}

namespace Grasshopper.Kernel.Special
{
    public class GH_Group : GH_DocumentObject
    {
        public GH_Group() : base("Group", "Group", "A group of objects", "Params", "Util") { }

        public override Guid ComponentGuid => new Guid("6a1e2f3c-0d4b-4c55-9d2e-7f10a3b8c002");
    }
}
