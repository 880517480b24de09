namespace PelteMex.Rubicon.Drawing.Commands
{
    /// <summary>
    /// Sets the volume of the video player of the atom. The renderer answers whether it succeeded.
    /// </summary>
    public class SetVolumeCommand : IAtomRendererCommand<bool>
    {
        public SetVolumeCommand(string atomId, int volume)
        {
            AtomId = atomId;
            Volume = volume;
        }

        public string AtomId { get; }
        public int Volume { get; }
    }
}
