/*
 * Immutable pairing of an identifier string with the source kind it came from; both values are
 * fixed at construction.
 */
namespace Briteza.HardwareInfo {
    public class HardwareIdentifier {
        public HardwareIdentifierSource Source { get; }
        public string Identifier { get; }

        public HardwareIdentifier(HardwareIdentifierSource source, string identifier) {
            Source = source;
            Identifier = identifier;
        }
    }
}
