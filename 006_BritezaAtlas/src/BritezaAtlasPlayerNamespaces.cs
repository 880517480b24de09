// Namespaces that BritezaAtlasPlayer.cs names in its usings. None of their classes is used by it, so
// they are declared here empty.
namespace PelteMex.Client.Classes
{
}

namespace PelteMex.Rubicon.Interfaces
{
}

namespace RubiconInterface
{
}
