/*
 * A plain row of the CommonFunctions table, attached to each code.
 */
namespace Briteza.IrAbstractionComponent.SignalLookup
{
    internal class CommonFunction : ICommonFunction
    {
        public int CommonFunctionId { get; set; }
        public string FunctionKey { get; set; }
    }
}
