namespace Snap.Core.EntityModel
{
    /// <summary>
    /// An enum to characterize how a button's "local" properties can be managed through operations.
    /// </summary>
    /// <remarks>
    /// "Local" button properties are the label, color, image, behavior support settings, etc.
    /// Local properties can be modified by any combination of importing from Symbol Library or
    /// importing from external PageSet and through direct operations.
    /// E.g., the User can set the label of a button directly through any of the editor UI
    /// modules. However, a button that has a "SymbolSearch" navigation command can also set a
    /// label property. After that operation takes place, the button's label property is effectively
    /// "owned" by the SymbolSearch command, because later tools/services that wish to set its label
    /// need to query for this ownership (e.g., the symbol bar will observe this property and
    /// set the button's label).
    /// </remarks>
    public enum ButtonPropertyOwnership
    {
        /// <summary>
        /// NotSet is 0, so a property whose ownership was never assigned reads as NotSet.
        /// </summary>
        NotSet,     // Means "no change", "no ownership set"
        Command,    // E.g., SymbolSearch, Reset
        SymbolSearch,
        User        // Either an explicit set, or a values obtained through symbol library, import, model editor, etc.
    }
}
