/*
 * Looks up an image or sound resource by name.
 */
using Snap.Core.Common;

namespace Snap.Core.Services
{
    public interface IResourceService
    {
        IBritezaImage GetImage(string name);
        IBritezaSound GetSound(string name);
    }
}
