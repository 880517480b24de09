/*
 * Holds installer URI key strings for each environment; RootKey and Production contain the same
 * text.
 */
namespace Snap.Core.Common;

public static class StaticUriKeys
{
    public static class Installer
    {
        public const string RootKey = "TdAppInstaller";
        public const string Production = "TdAppInstaller";
        public const string Staging = "TdAppInstaller_Staging";
        public const string Test = "TdAppInstaller_Test";
        public const string Test2 = "TdAppInstaller_Test2";
    }
}
