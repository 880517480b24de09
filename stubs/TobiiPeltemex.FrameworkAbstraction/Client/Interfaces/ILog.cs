// Stand-in for the Framework Abstraction client SDK: the sink the client application hands it for its log messages.
using System;

namespace TobiiPeltemex.FrameworkAbstraction.Client.Interfaces
{
    public interface ILog
    {
        void Debug(string message);

        void Info(string message);

        void Warn(string message, Exception ex);

        void Error(string message, Exception ex);

        void Fatal(string message, Exception ex);
    }
}
