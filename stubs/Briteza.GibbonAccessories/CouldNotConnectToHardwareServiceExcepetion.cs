// Stand-in for the accessory library's error when the device's hardware service cannot be reached.
using System;

namespace Briteza.GibbonAccessories
{
    public class CouldNotConnectToHardwareServiceExcepetion : Exception
    {
    }
}
