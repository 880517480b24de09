/*
 * Normalises a signal in place for HBG devices. HBG and Gewa text pass through untouched, spaces
 * included. Pronto text is converted to HBG bytes and re-encoded as Base64. Any other input throws
 * SignalFormatException.
 */
using Briteza.IrAbstractionComponent.Exceptions;

namespace Briteza.IrAbstractionComponent.Utilities.HbgIr {
    internal class HbgSignalFormatConverter : ISignalFormatConverter {
        public void EnsureProperFormat(ref string signal) {
            if (SignalConversionUtilities.IsHbgFormat(signal)) {
                return;
            }

            if (SignalConversionUtilities.IsGewaFormat(signal)) {
                return;
            }

            if (SignalConversionUtilities.IsProntoFormat(signal)) {
                signal = Base64Converter.EncodeBytes64(SignalConversionUtilities.FromProntoSignalStringToHbgBytes(signal));
                return;
            }

            throw new SignalFormatException("Unrecognized signal format.");
        }
    }
}
