/*
 * Levels of reach rising from None (0) to InternetAccess (3).
 */
namespace Briteza.Device.Network
{
    public enum ConnectivityLevel
    {
        None = 0,
        LocalAccess = 1,
        LimitedInternetAccess = 2,
        InternetAccess = 3
    }
}
