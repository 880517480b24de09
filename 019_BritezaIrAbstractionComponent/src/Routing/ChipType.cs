/*
 * Chip families the component tells apart; Unknown comes first, so it is the default value.
 */
namespace Briteza.IrAbstractionComponent.Routing
{
    public enum ChipType
    {
        Unknown,
        Hbg,
        BritezaMicro,
        Gewa,
    }
}
