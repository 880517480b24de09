namespace PelteMex.Rubicon.Drawing.Commands
{
    /// <summary>
    /// Turns repeating of the video player of the atom on or off. The renderer answers whether it succeeded.
    /// </summary>
    public class SetRepeatCommand : IAtomRendererCommand<bool>
    {
        public SetRepeatCommand(string atomId, bool repeat)
        {
            AtomId = atomId;
            Repeat = repeat;
        }

        public string AtomId { get; }
        public bool Repeat { get; }
    }
}
