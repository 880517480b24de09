/*
 * Holds the `accessit` identifier string and the GUIDs of the BLE service and characteristic used
 * to talk to the device.
 */
using System;
namespace Briteza.AccessIt
{
    public static class AccessItBleConstants
    {
        public static string AccessItIdentifier = "accessit";
        public static Guid AccessItCommunicationService = Guid.Parse("{49535343-fe7d-4ae5-8fa9-9fafd205e455}");
        public static Guid AccessItCommunicationCharacteristic = Guid.Parse("{49535343-1e4d-4bd9-ba61-23c647249616}");
    }

}
