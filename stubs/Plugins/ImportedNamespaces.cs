// Stand-ins for the namespaces that game files import but take nothing from: SimpleJSON (a JSON
// library), Gleed2D.InGame (a level editor's runtime) and CustomTools (editor tools). Each holds
// one internal placeholder so that the using directives compile.
namespace SimpleJSON
{
	internal static class Placeholder { }
}

namespace Gleed2D.InGame
{
	internal static class Placeholder { }
}

namespace CustomTools
{
	internal static class Placeholder { }
}
