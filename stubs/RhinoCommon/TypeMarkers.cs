// Stand-in for Rhino 8's RhinoCommon (the host program): types the plug-in names only in typeof(...).
namespace Rhino.Geometry.Intersect { public class Intersection { } }
namespace Rhino.Input.Custom { public class GetPoint { } }
namespace Rhino.Collections { public class ArchivableDictionary { } }
namespace Rhino.Render { public class RenderMaterial { } }
namespace Rhino.Display { public class DisplayModeDescription { } }
