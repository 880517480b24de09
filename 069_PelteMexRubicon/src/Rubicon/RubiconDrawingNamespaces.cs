// Namespaces that RTextMeasurer.cs imports. None of their types is used by the files of this
// build, so they are only declared here.
namespace PelteMex.Rubicon.Drawing.RubiconImpl
{
}

namespace PelteMex.Rubicon.Drawing.AtomRenderers.Animation
{
}

// Imported by the Atlas theme classes (RubiconThemes), which use none of its types.
namespace PelteMex.Rubicon.Drawing.Effects
{
}
