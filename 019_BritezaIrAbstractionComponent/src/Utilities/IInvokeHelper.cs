/*
 * Public contract for running an action or a function through InvokeIfRequired, each returning a
 * task, with Initialize as a separate setup step.
 */
using System;
using System.Threading.Tasks;

namespace Briteza.IrAbstractionComponent.Utilities
{
    public interface IInvokeHelper
    {
        Task Initialize();

        Task InvokeIfRequired(Action action);

        Task InvokeIfRequired<T>(Func<T> func);
    }
}
