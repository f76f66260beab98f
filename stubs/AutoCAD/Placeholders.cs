// Stand-in for host namespaces the project only imports (Autodesk.AutoCAD.Colors, Autodesk.AutoCAD.Internal).
namespace Autodesk.AutoCAD.Colors
{
	public enum ColorMethod { ByLayer, ByBlock, ByAci }
}

namespace Autodesk.AutoCAD.Internal
{
	public enum Placeholder { None }
}
