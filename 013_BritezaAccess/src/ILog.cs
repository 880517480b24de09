/*
 * Logging contract with a trace message and an error that takes the exception.
 */
using System;

namespace Briteza.Access
{
    public interface ILog
    {
        void Trace(string message);
        void Error(Exception e, string message);
    }
}
