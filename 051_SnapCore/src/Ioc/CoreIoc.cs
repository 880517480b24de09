/*
 * Process-wide access point to a single MicrosoftDiIocProvider held in a static field; each member
 * forwards to whichever instance the field holds at the moment of the call.
 */
namespace Snap.Core.Ioc
{
    public static class CoreIoc
    {
        private static MicrosoftDiIocProvider _provider = new MicrosoftDiIocProvider();

        public static IIocProvider Provider => _provider;

        public static bool IsTypeRegistrationComplete => _provider.IsTypeRegistrationComplete;

        /// <summary>
        /// Handlers attach to the current instance, so after SetProvider or Initialize they stay on
        /// the replaced provider and never hear the new one complete.
        /// </summary>
        public static event System.EventHandler TypeRegistrationCompleted
        {
            add => _provider.TypeRegistrationCompleted += value;
            remove => _provider.TypeRegistrationCompleted -= value;
        }

        public static void Initialize()
        {
            SetProvider(new MicrosoftDiIocProvider());
        }

        public static void SetTypeRegistrationCompleted()
        {
            _provider.SetTypeRegistrationCompleted();
        }

        public static void SetProvider(MicrosoftDiIocProvider provider)
        {
            _provider = provider;
        }
    }
}
