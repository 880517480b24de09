using System;

namespace PelteMex.AppManager
{
    /// <summary>
    /// Holds how the platform makes the printer that scripts print through; the last registration
    /// wins. The script engine's print actions would ask it for a printer; no script interpreter
    /// is part of this build, so nothing does yet.
    /// </summary>
    public static class ScriptAtomPrinterFactory
    {
        private static Func<IScriptAtomPrinter> _creator;

        public static void Register(Func<IScriptAtomPrinter> creator)
        {
            _creator = creator;
        }
    }
}
