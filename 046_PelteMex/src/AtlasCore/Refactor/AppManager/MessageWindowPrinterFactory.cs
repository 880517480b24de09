using System;

namespace AtlasCore.Refactor.AppManager
{
    /// <summary>
    /// Hands out the message window printer of the app: the printing module registers how to make
    /// one once its container is built. Null until then.
    /// </summary>
    public static class MessageWindowPrinterFactory
    {
        private static Func<IMessageWindowPrinter> _create;

        public static void Register(Func<IMessageWindowPrinter> create)
        {
            _create = create;
        }

        public static IMessageWindowPrinter Create()
        {
            return _create?.Invoke();
        }
    }
}
