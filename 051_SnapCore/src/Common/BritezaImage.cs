/*
 * Abstract image base that passes its constructors to BritezaData; an identifier hashed from the
 * bytes gets the IMG qualifier, as in IMG:hash.
 */
using System;

namespace Snap.Core.Common
{
	/// <inheritdoc cref="IBritezaImage" />
	public abstract class BritezaImage : BritezaData, IBritezaImage
	{
		protected BritezaImage(byte[] data) : base(data, "IMG")
		{
		}

		protected BritezaImage(string identifier, byte[] data) : base(identifier, data)
		{
		}

		protected BritezaImage(string identifier, Func<byte[]> dataProvider, bool retainData = true) : base(identifier, dataProvider, retainData)
		{
		}
	}
}
