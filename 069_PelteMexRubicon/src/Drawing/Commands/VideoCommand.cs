namespace PelteMex.Rubicon.Drawing.Commands
{
    /// <summary>
    /// Asks the video player of the atom for an action or a value that needs no argument; the
    /// renderer answers with the value, or with whether the action succeeded.
    /// </summary>
    public class VideoCommand<TReturn> : IAtomRendererCommand<TReturn>
    {
        public VideoCommand(string atomId, AtomVideoCommandType commandType)
        {
            AtomId = atomId;
            CommandType = commandType;
        }

        public string AtomId { get; }
        public AtomVideoCommandType CommandType { get; }
    }
}
