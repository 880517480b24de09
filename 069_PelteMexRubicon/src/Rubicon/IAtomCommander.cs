using PelteMex.Rubicon.Drawing.Commands;

namespace PelteMex.Rubicon.Rubicon
{
    /// <summary>
    /// Sends commands to the platform's renderer.
    /// </summary>
    public interface IAtomCommander
    {
        void SendCommandAsync(IAtomRendererCommand command);
        TReturn SendCommandSync<TReturn>(IAtomRendererCommand<TReturn> command);
    }
}
