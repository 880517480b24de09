namespace PelteMex.Rubicon.Drawing.Commands
{
    /// <summary>
    /// Loads the media into the video player of the atom, repeating it or not. The renderer
    /// answers whether it succeeded.
    /// </summary>
    public class PreloadVideoCommand : IAtomRendererCommand<bool>
    {
        public PreloadVideoCommand(string atomId, string mediaFileUri, bool repeat)
        {
            AtomId = atomId;
            MediaFileUri = mediaFileUri;
            Repeat = repeat;
        }

        public string AtomId { get; }
        public string MediaFileUri { get; }
        public bool Repeat { get; }
    }
}
