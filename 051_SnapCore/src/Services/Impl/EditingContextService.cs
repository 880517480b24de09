namespace Snap.Core.Services.Impl
{
    public sealed class EditingContextService : IEditingContextService
    {
        /// <summary>
        /// Even that is raised before current editing context changes.
        /// </summary>
        public event OnEditingContextAboutToChange EditingContextAboutToChange;

        public void RaiseEditingContextAboutToChange(EditingContextChangeArgs args)
        {
            if (args == null)
            {
                // Handlers never receive null, because EditingContextChangeArgs.Empty is
                // substituted.
                args = EditingContextChangeArgs.Empty;
            }

            EditingContextAboutToChange?.Invoke(this, args);
        }
    }
}
