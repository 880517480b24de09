// Namespaces that AppManager/AppMngr.cs, Input/InputInterface.cs and Input/InputManager.cs name in
// their usings. None of their classes is used by these files, so they are declared here empty.
namespace PelteMex.AtlasCore.Settings
{
}

namespace PelteMex.AtlasUI.NetStandard.Container
{
}

namespace PelteMex.AtlasUI.NetStandard.SystemDialogUI
{
}

namespace PelteMex.Brevity
{
}

namespace PelteMex.Common.AtlasTypes
{
}

namespace PelteMex.Common.Extensions
{
}

namespace PelteMex.Common.Utilities
{
}
