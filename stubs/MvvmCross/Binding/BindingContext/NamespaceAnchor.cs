// Replacement of MvvmCross written for this build from the program's calls.
namespace MvvmCross.Binding.BindingContext
{
    /// <summary>
    /// The program imports this namespace but uses nothing from it; this type only makes the
    /// namespace exist so that the import compiles.
    /// </summary>
    internal static class NamespaceAnchor
    {
    }
}
