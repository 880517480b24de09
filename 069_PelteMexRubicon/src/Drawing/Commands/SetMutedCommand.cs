namespace PelteMex.Rubicon.Drawing.Commands
{
    /// <summary>
    /// Mutes (true) or unmutes the video player of the atom. The renderer answers whether it succeeded.
    /// </summary>
    public class SetMutedCommand : IAtomRendererCommand<bool>
    {
        public SetMutedCommand(string atomId, bool muted)
        {
            AtomId = atomId;
            Muted = muted;
        }

        public string AtomId { get; }
        public bool Muted { get; }
    }
}
