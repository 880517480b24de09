/*
 * Logging sink with four levels; Error takes the exception plus an optional message.
 */
using System;

namespace Briteza.IrAbstractionComponent.Logging
{
    public interface ILogger
    {
        void Info(string message);
        void Warning(string message);
        void Error(Exception e, string message = null);
        void Trace(string message);
    }
}
