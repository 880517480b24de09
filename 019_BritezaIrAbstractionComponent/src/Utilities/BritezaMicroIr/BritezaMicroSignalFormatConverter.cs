/*
 * Normalises a signal in place for BritezaMicro devices, producing space-free Pronto hex text or
 * Gewa text with its spaces removed. Formats are tried in the order Pronto, Gewa, HBG. HBG Base64
 * text is first converted to Pronto text. Any other input, or an HBG conversion that yields
 * nothing, throws SignalFormatException.
 */
using Briteza.IrAbstractionComponent.Exceptions;

namespace Briteza.IrAbstractionComponent.Utilities.BritezaMicroIr {
    internal class BritezaMicroSignalFormatConverter : ISignalFormatConverter {
        public void EnsureProperFormat(ref string signal) {
            if (SignalConversionUtilities.IsProntoFormat(signal)) {
                signal = signal.Replace(" ", "");
                return;
            }

            if (SignalConversionUtilities.IsGewaFormat(signal)) {
                signal = signal.Replace(" ", "");
                return;
            }

            if (SignalConversionUtilities.IsHbgFormat(signal)) {
                signal = SignalConversionUtilities.ToProntoSignalStringFromBase64HbgString(signal);
                if (string.IsNullOrEmpty(signal)) {
                    throw new SignalFormatException("failed to convert from HBG signal format to Pronto signal format.");
                }

                signal = signal.Replace(" ", "");
                return;
            }

            throw new SignalFormatException("Unrecognized signal format.");
        }
    }
}
