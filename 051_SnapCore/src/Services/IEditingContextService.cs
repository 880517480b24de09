namespace Snap.Core.Services
{
    /// <summary>
    /// Tells listeners before the editing context (selection, mode, settings category...) changes.
    /// </summary>
    public interface IEditingContextService
    {
        event OnEditingContextAboutToChange EditingContextAboutToChange;

        void RaiseEditingContextAboutToChange(EditingContextChangeArgs args);
    }
}
