namespace PelteMex.Rubicon.Drawing.Commands
{
    /// <summary>
    /// A command the engine sends to the platform's renderer through IAtomCommander.
    /// </summary>
    public interface IAtomRendererCommand
    {
    }

    /// <summary>
    /// A command the renderer answers with a value.
    /// </summary>
    public interface IAtomRendererCommand<TReturn> : IAtomRendererCommand
    {
    }
}
