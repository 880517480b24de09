/*
 * Exposes the available access method types and the active method, and switches the active method
 * through a returned Task.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Briteza.Access
{
    public interface IAccessService
    {
        IEnumerable<AccessMethodType> AvailableAccessMethods { get; }
        IAccessMethod ActiveAccessMethod { get; }

        Task SetActiveAccessMethod(AccessMethodType accessMethodType);
    }
}
