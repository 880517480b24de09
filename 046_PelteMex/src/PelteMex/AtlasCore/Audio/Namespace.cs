// InputMethodTouchExit.cs opens this namespace but uses nothing from it; it is declared here so the using
// resolves.
namespace PelteMex.AtlasCore.Audio
{
}
