namespace Snap.Core.Common
{
	/// <summary>
	/// This data type represents a digital image or graphic.
	/// </summary>
	public class UserImage : BritezaImage
	{
		public UserImage(byte[] data) : base(data)
		{
		}

		/// <inheritdoc />
		public override IBritezaData DeepCopy()
		{
			// Rehashes the same bytes, so the copy gets the same identifier.
			return new UserImage(Data);
		}
	}
}
