namespace Briteza.IrAbstractionComponent.Utilities {
    using System;

    internal static class Base64Converter {
        /// <summary>
        /// Throws FormatException on malformed base64; IsHbgFormat relies on that to reject input.
        /// </summary>
        public static byte[] DecodeBytes(string encodedString) {
            var byteArray = Convert.FromBase64String(encodedString);
            return byteArray;
        }

        public static string EncodeBytes64(byte[] byteArray) {
            var output = Convert.ToBase64String(byteArray);

            return output;
        }
    }
}
