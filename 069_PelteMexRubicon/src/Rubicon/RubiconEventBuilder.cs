/*
 * Static holder for one IRubiconEventFactory. Instance stays null until SetInstance assigns it;
 * later calls replace it.
 */
namespace PelteMex.Rubicon.Rubicon
{
    public static class RubiconEventBuilder
    {
        public static void SetInstance(IRubiconEventFactory factory)
        {
            Instance = factory;
        }
        public static IRubiconEventFactory Instance { get; private set; }
    }
}
