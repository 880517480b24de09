/*
 * A row of the CodeSets table. CommonFunction stays unset until IrSqliteNetSignalLibrary looks it
 * up by CommonFunctionId.
 */
namespace Briteza.IrAbstractionComponent.SignalLookup
{
    internal class ProntoCode : IProntoCode
    {
        public int CodeSetId { get; set; }
        public int ModelId { get; set; }
        public string Code { get; set; }
        public string FunctionName { get; set; }
        public int CommonFunctionId { get; set; }
        public ICommonFunction CommonFunction { get; set; }
    }
}
