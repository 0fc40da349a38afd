// Stand-in for Rhino 8's RhinoCommon (the host program): plain geometry whose bounding boxes and
// lengths are computed from its points. Not a modeller.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Rhino.Geometry
{
    public struct Point3d
    {
        public Point3d(double x, double y, double z) { X = x; Y = y; Z = z; }

        public double X { get; set; }
        public double Y { get; set; }
        public double Z { get; set; }

        public static Point3d Origin => new Point3d(0, 0, 0);

        public double DistanceTo(Point3d other) => (this - other).Length;

        public static Vector3d operator -(Point3d a, Point3d b) => new Vector3d(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        public static Point3d operator +(Point3d a, Vector3d v) => new Point3d(a.X + v.X, a.Y + v.Y, a.Z + v.Z);

        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "{0},{1},{2}", X, Y, Z);
    }

    public struct Vector3d
    {
        public Vector3d(double x, double y, double z) { X = x; Y = y; Z = z; }

        public double X { get; set; }
        public double Y { get; set; }
        public double Z { get; set; }

        public double Length => Math.Sqrt(X * X + Y * Y + Z * Z);
    }

    public struct Interval
    {
        public Interval(double t0, double t1) { T0 = t0; T1 = t1; }

        public double T0 { get; }
        public double T1 { get; }

        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "{0},{1}", T0, T1);
    }

    public struct BoundingBox
    {
        public BoundingBox(Point3d min, Point3d max) { Min = min; Max = max; }

        /// <summary>The smallest box holding every point; an empty sequence gives an invalid box.</summary>
        public BoundingBox(IEnumerable<Point3d> points)
        {
            var list = points.ToList();
            if (list.Count == 0)
            {
                this = Empty;
                return;
            }
            Min = new Point3d(list.Min(p => p.X), list.Min(p => p.Y), list.Min(p => p.Z));
            Max = new Point3d(list.Max(p => p.X), list.Max(p => p.Y), list.Max(p => p.Z));
        }

        public static BoundingBox Empty => new BoundingBox(new Point3d(1, 1, 1), new Point3d(-1, -1, -1));

        public Point3d Min { get; }
        public Point3d Max { get; }
        public bool IsValid => Min.X <= Max.X && Min.Y <= Max.Y && Min.Z <= Max.Z;
        public Point3d Center => new Point3d((Min.X + Max.X) / 2, (Min.Y + Max.Y) / 2, (Min.Z + Max.Z) / 2);
        public Vector3d Diagonal => Max - Min;
    }

    public struct Line
    {
        public Line(Point3d from, Point3d to) { From = from; To = to; }

        public Point3d From { get; }
        public Point3d To { get; }
        public double Length => From.DistanceTo(To);
    }

    public abstract class GeometryBase
    {
        internal abstract IEnumerable<Point3d> GetPoints();

        /// <summary>
        /// The accurate flag is ignored here, and the box always bounds the points GetPoints
        /// yields. In Rhino, false may give a looser box.
        /// </summary>
        public BoundingBox GetBoundingBox(bool accurate) => new BoundingBox(GetPoints());
    }

    public class Point : GeometryBase
    {
        public Point(Point3d location) { Location = location; }

        public Point3d Location { get; set; }

        internal override IEnumerable<Point3d> GetPoints() => new[] { Location };
    }

    public class PointCloud : GeometryBase
    {
        private readonly List<Point3d> _points;

        public PointCloud(IEnumerable<Point3d> points) { _points = points.ToList(); }

        public int Count => _points.Count;

        internal override IEnumerable<Point3d> GetPoints() => _points;
    }

    public abstract class Curve : GeometryBase
    {
        public abstract double GetLength();
    }

    public class LineCurve : Curve
    {
        public LineCurve(Point3d from, Point3d to) : this(new Line(from, to)) { }
        public LineCurve(Line line) { Line = line; }

        public Line Line { get; }

        public override double GetLength() => Line.Length;

        internal override IEnumerable<Point3d> GetPoints() => new[] { Line.From, Line.To };
    }

    public class Mesh : GeometryBase
    {
        /// <summary>The vertices; each face is a list of vertex indices.</summary>
        public List<Point3d> Vertices { get; } = new List<Point3d>();
        public List<int[]> Faces { get; } = new List<int[]>();

        internal override IEnumerable<Point3d> GetPoints() => Vertices;
    }

    public abstract class Surface : GeometryBase
    {
        public abstract Interval Domain(int direction);
    }

    /// <summary>A planar profile curve swept straight up the world Z axis.</summary>
    public class Extrusion : Surface
    {
        private readonly Curve _profile;
        private readonly double _height;

        private Extrusion(Curve profile, double height) { _profile = profile; _height = height; }

        /// <summary>
        /// The cap argument is ignored here and the shape never gets end caps, whereas Rhino caps
        /// both ends when cap is true.
        /// </summary>
        public static Extrusion Create(Curve planarCurve, double height, bool cap) => new Extrusion(planarCurve, height);

        /// <summary>
        /// Both arguments are ignored here and the same profile curve is always returned. Rhino
        /// returns the profile at that index, placed at parameter s along the path.
        /// </summary>
        public Curve Profile3d(int profileIndex, double s) => _profile;

        public LineCurve PathLineCurve()
        {
            Point3d start = _profile.GetPoints().First();
            return new LineCurve(start, start + new Vector3d(0, 0, _height));
        }

        public override Interval Domain(int direction)
            => new Interval(0, direction == 0 ? _profile.GetLength() : _height);

        internal override IEnumerable<Point3d> GetPoints()
            => _profile.GetPoints().SelectMany(p => new[] { p, p + new Vector3d(0, 0, _height) });
    }

    /// <summary>A box solid: its eight corners and six faces.</summary>
    public class Brep : GeometryBase
    {
        private readonly BoundingBox _box;

        private Brep(BoundingBox box) { _box = box; }

        public static Brep CreateFromBox(BoundingBox box) => new Brep(box);

        /// <summary>
        /// Here the faces are only six fixed names. Rhino gives a list of BrepFace objects taken
        /// from the actual solid.
        /// </summary>
        public IReadOnlyList<string> Faces { get; } = new[] { "Bottom", "Top", "Front", "Back", "Left", "Right" };

        internal override IEnumerable<Point3d> GetPoints() => new[] { _box.Min, _box.Max };
    }
}
