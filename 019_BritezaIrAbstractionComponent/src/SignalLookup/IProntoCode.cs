/*
 * Lookup record for one Pronto code of a model, linked to its code set, its function name and a
 * common function.
 */
namespace Briteza.IrAbstractionComponent.SignalLookup
{
    public interface IProntoCode
    {
        int CodeSetId { get; set; }

        int ModelId { get; set; }

        string Code { get; set; }

        string FunctionName { get; set; }

        int CommonFunctionId { get; set; }

        ICommonFunction CommonFunction { get; set; }
    }
}
