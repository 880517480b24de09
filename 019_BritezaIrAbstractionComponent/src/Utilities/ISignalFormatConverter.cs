/*
 * Normalizes a signal string in place, through a ref parameter.
 */
namespace Briteza.IrAbstractionComponent.Utilities
{
    internal interface ISignalFormatConverter
    {
        void EnsureProperFormat(ref string signal);
    }
}
