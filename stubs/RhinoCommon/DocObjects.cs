// Stand-in for Rhino 8's RhinoCommon (the host program): document objects, attributes, layers and tables.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Rhino.Display;
using Rhino.Geometry;

namespace Rhino.DocObjects
{
    public enum ObjectType { None, Point, Curve, Surface, Brep, Mesh, PointSet, Extrusion }

    public class RhinoObject
    {
        internal RhinoObject(GeometryBase geometry, ObjectAttributes attributes)
        {
            Geometry = geometry;
            Attributes = attributes ?? new ObjectAttributes();
        }

        public Guid Id { get; } = Guid.NewGuid();
        public GeometryBase Geometry { get; }
        public ObjectAttributes Attributes { get; }
    }

    public class ObjectAttributes
    {
        private readonly List<int> _groups = new List<int>();

        public string Name { get; set; }
        public int LayerIndex { get; set; }

        public void AddToGroup(int groupIndex) => _groups.Add(groupIndex);

        /// <summary>The indices of the groups the object belongs to; null when it belongs to none.</summary>
        public int[] GetGroupList() => _groups.Count == 0 ? null : _groups.ToArray();
    }

    public class Layer
    {
        public string Name { get; set; }
        /// <summary>
        /// With no parent layers in this stub, FullPath is just the name. In Rhino it holds the
        /// parent path, joined with "::".
        /// </summary>
        public string FullPath => Name;
        public int Index { get; internal set; }
        public Color Color { get; set; }
    }
}

namespace Rhino.DocObjects.Tables
{
    public sealed class ObjectTable : IEnumerable<RhinoObject>
    {
        private readonly List<RhinoObject> _objects = new List<RhinoObject>();

        public Guid Add(GeometryBase geometry, ObjectAttributes attributes)
        {
            var rhinoObject = new RhinoObject(geometry, attributes);
            _objects.Add(rhinoObject);
            return rhinoObject.Id;
        }

        public Guid AddPoint(Point3d point) => Add(new Rhino.Geometry.Point(point), null);

        public Guid AddLine(Point3d from, Point3d to) => Add(new LineCurve(from, to), null);

        public RhinoObject Find(Guid objectId) => _objects.FirstOrDefault(o => o.Id == objectId);

        internal bool RemoveLast()
        {
            if (_objects.Count == 0) return false;
            _objects.RemoveAt(_objects.Count - 1);
            return true;
        }

        public IEnumerator<RhinoObject> GetEnumerator() => _objects.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>A new document holds layer "Default" at index 0.</summary>
    public sealed class LayerTable
    {
        private readonly List<Layer> _layers = new List<Layer> { new Layer { Name = "Default", Color = Color.Black } };

        public int Count => _layers.Count;

        public Layer this[int index] => _layers[index];

        public Layer FindName(string layerName) => _layers.FirstOrDefault(layer => layer.Name == layerName);

        public int Add(string layerName, Color layerColor)
        {
            _layers.Add(new Layer { Name = layerName, Color = layerColor, Index = _layers.Count });
            return _layers.Count - 1;
        }
    }

    public sealed class ViewTable
    {
        public RhinoView ActiveView { get; } = new RhinoView();

        /// <summary>
        /// Does nothing here, whereas Rhino redraws the document's views.
        /// </summary>
        public void Redraw() { }
    }
}
