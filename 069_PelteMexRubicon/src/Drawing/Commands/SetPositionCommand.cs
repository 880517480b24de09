namespace PelteMex.Rubicon.Drawing.Commands
{
    /// <summary>
    /// Moves the video player of the atom to the position. The renderer answers whether it succeeded.
    /// </summary>
    public class SetPositionCommand : IAtomRendererCommand<bool>
    {
        public SetPositionCommand(string atomId, long position)
        {
            AtomId = atomId;
            Position = position;
        }

        public string AtomId { get; }
        public long Position { get; }
    }
}
