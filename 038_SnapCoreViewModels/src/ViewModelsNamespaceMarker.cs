namespace Snap.Core.ViewModels
{
    /// <summary>
    /// Library marker class that allows core platforms to find the assembly
    /// </summary>
    public class ViewModelsNamespaceMarker
    {
        /// <summary>
        /// Private constructor: the type exists only to be referenced, never instantiated.
        /// </summary>
        private ViewModelsNamespaceMarker()
        {
        }
    }
}
