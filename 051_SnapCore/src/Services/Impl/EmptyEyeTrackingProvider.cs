/*
 * Supplies the IEyeControlWrapper registered in CoreIoc.Provider, and falls back to a do-nothing
 * wrapper when none resolves.
 */
using Snap.Core.Ioc;
using Snap.Core.Services;

namespace Snap.Core.Services.Impl
{
    public class EmptyEyeTrackingProvider : IEyeTrackingProvider
    {
        public IEyeControlWrapper GetOrCreateEyeTracker()
        {
            if (CoreIoc.Provider.TryResolve<IEyeControlWrapper>(out var tracker))
            {
                return tracker;
            }
            
            // A new instance is created on each call; nothing is cached.
            return new EmptyEyeTrackingWrapper();
        }
    }
}
