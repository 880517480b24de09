/*
 * Accepts a signal string if SignalConversionUtilities recognizes it as Gewa, Pronto or HBG
 * format, checked in that order, and otherwise throws SignalFormatException. The ref parameter is
 * never reassigned, so accepted input passes through unchanged.
 */
using Briteza.IrAbstractionComponent.Exceptions;

namespace Briteza.IrAbstractionComponent.Utilities.GewaIr
{
    internal class GewaSignalFormatConverter : ISignalFormatConverter
    {
        public void EnsureProperFormat(ref string signal)
        {
            if(SignalConversionUtilities.IsGewaFormat(signal))
            {
                return;
            }

            if(SignalConversionUtilities.IsProntoFormat(signal))
            {
                return;
            }

            if(SignalConversionUtilities.IsHbgFormat(signal))
            {
                return;
            }

            throw new SignalFormatException("Unrecognized signal format.");
        }
    }
}
