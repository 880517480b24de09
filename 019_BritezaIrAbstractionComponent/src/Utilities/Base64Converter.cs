/*
 * Thin wrappers over the Convert Base64 methods, used to turn HBG signal bytes into text and back.
 */
namespace Briteza.IrAbstractionComponent.Utilities {
    using System;

    internal static class Base64Converter {
        public static byte[] DecodeBytes(string encodedString) {
            return Convert.FromBase64String(encodedString);
        }

        public static string EncodeBytes64(byte[] byteArray) {
            return Convert.ToBase64String(byteArray);
        }
    }
}
