// The namespaces of Atlas's base data types, the refactored WinForms controls and PelteMex's core
// library that DesignMode.cs names in its usings. None of their classes is used by this build, so
// they are declared here empty.
namespace AtlasCore.Base.DataTypes
{
}

namespace Common.Refactor.WinControls
{
}

namespace PelteMex.Core.NetStandard
{
}
