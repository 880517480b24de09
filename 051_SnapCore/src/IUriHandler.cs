namespace Snap.Core
{
    /// <summary>
    /// Handles the program's own URIs it recognizes (registered with OpenUriHandler).
    /// </summary>
    public interface IUriHandler
    {
        bool CanHandleUri(System.Uri uri);

        void HandleUri(System.Uri uri);
    }
}
