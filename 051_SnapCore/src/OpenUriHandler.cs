/*
 * Dispatches a URI to every registered handler that says it can handle it, and returns whether at
 * least one did.
 */
namespace Snap.Core
{
    public class OpenUriHandler
    {
        private readonly System.Collections.Generic.List<IUriHandler> _registeredHandlers;

        public OpenUriHandler()
        {
            _registeredHandlers = new System.Collections.Generic.List<IUriHandler>();
        }

        public void RegisterHandler(IUriHandler handler)
        {
            // Duplicates are ignored, so a handler runs at most once per dispatch.
            if (!this._registeredHandlers.Contains(handler))
                this._registeredHandlers.Add(handler);
        }

        public void UnRegisterHandler(IUriHandler handler)
        {
            this._registeredHandlers.Remove(handler);
        }

        public bool HandleUri(System.Uri uri)
        {
            if (uri == null)
                return false;
            bool handled = false;
            // Iterates a snapshot, so handlers may register or unregister during dispatch without
            // breaking the loop.
            foreach (IUriHandler uriHandler in this._registeredHandlers.ToArray())
            {
                if (uriHandler.CanHandleUri(uri))
                {
                    uriHandler.HandleUri(uri);
                    handled = true;
                }
            }
            return handled;
        }
    }
}
