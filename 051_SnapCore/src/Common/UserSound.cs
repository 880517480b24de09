using Snap.Core.EntityModel;

namespace Snap.Core.Common
{
	/// <summary>
	/// This data type represents a digital sound or recording.
	/// </summary>
	public class UserSound : BritezaSound
	{
		public UserSound(byte[] data, SoundMetadata metadata = null) : base(data, metadata)
		{
		}

		public UserSound(string identifier, byte[] data, SoundMetadata metadata) : base(identifier, data, metadata)
		{
		}

		/// <inheritdoc />
		public override IBritezaData DeepCopy()
		{
			// The copy's identifier is rehashed from the bytes, even if the original had an
			// explicit identifier. Null metadata stays null.
			return new UserSound(Data, Metadata?.DeepCopy());
		}
	}
}
