// The namespaces of Rubicon's base and UI libraries that Input/AppModeInputHandler.cs and Input/DragItem.cs
// name in their usings. None of their classes is used by this build, so they are declared here empty.
namespace PelteMex.Rubicon.Base.ProjectBase
{
}

namespace PelteMex.Rubicon.Base.Utilities
{
}

namespace PelteMex.Rubicon.UI.Pages
{
}

namespace PelteMex.Rubicon.Container
{
}
