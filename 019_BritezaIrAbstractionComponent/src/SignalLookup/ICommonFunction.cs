namespace Briteza.IrAbstractionComponent.SignalLookup
{
    public interface ICommonFunction
    {
        /*
           * Power
           * Volume Up
           * Volume Down
           * Operation Mode
           * Set
           * Channel Up
           * Channel Down
           * Mute
           * Number Keys
           * Direction Keys
           * Return
           * Enter/Musical Note
           * Cancel
           * Auto
           * Heat
           * Cool
           * Fan
           * Dry
           * Temperature Up
           * Temperature Down
           * Sleep
           */

        int CommonFunctionId { get; set; }

        /// <summary>
        /// The list above names the common functions. CommonFunctionId matches
        /// IProntoCode.CommonFunctionId.
        /// </summary>
        string FunctionKey { get; set; }
    }
}
