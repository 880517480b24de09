using System;

namespace PelteMex.AppManager
{
    /// <summary>
    /// Makes the printer scripts print with, through the maker the host registered; null when none
    /// is.
    /// </summary>
    public static class ScriptAtomPrinterFactory
    {
        private static Func<IScriptAtomPrinter> _create;

        public static void Register(Func<IScriptAtomPrinter> create)
        {
            _create = create;
        }

        public static IScriptAtomPrinter Create()
        {
            return _create?.Invoke();
        }
    }
}
