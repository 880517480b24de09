namespace Snap.Core.EntityModel
{
    public class SoundMetadata
    {
        public string FileName { get; set; }

        /// <summary>
        /// Performs a deep copy of an entity
        /// Content Logged
        /// </summary>
        /// <returns><see cref="SoundMetadata"/> clone of entity</returns>
        public SoundMetadata DeepCopy()
        {
            // Copying the string reference is enough for a deep copy because strings are
            // immutable.
            var clone = new SoundMetadata
            {
                FileName = FileName
            };

            return clone;
        }
    }
}
