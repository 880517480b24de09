// Namespaces that RTextMeasurer.cs imports. None of their types is used by the files of this
// build, so they are only declared here.
namespace PelteMex.Rubicon.Drawing.RubiconImpl
{
}

namespace PelteMex.Rubicon.Drawing.AtomRenderers.Animation
{
}
