using Briteza.Access;

namespace Snap.Core
{
    /// <summary>
    /// Lets access methods tell the program model about their state.
    /// </summary>
    public interface ISnapAccessDelegate
    {
        /// <summary>
        /// Records that the access method was started while the program was inactive, so it is
        /// started when the program becomes active again.
        /// </summary>
        void RegisterAccessMethodStartWhileDeactivated(AccessMethodType accessMethodType);
    }
}
