/*
 * Abstract sound base that passes its constructors to BritezaData and stores SoundMetadata
 * alongside the bytes, which may be given up front or loaded on demand.
 */
using System;
using Snap.Core.EntityModel;

namespace Snap.Core.Common
{
	/// <inheritdoc cref="IBritezaSound" />
	public abstract class BritezaSound : BritezaData, IBritezaSound
	{
		/// <summary>
		/// ComputeHashIdentifier puts this before a colon and the base64 hash, so a hashed sound's
		/// identifier reads SND:hash.
		/// </summary>
		public static readonly string IdentifierQualifier = "SND";

		protected BritezaSound(byte[] data, SoundMetadata metadata = null) : base(data, IdentifierQualifier)
		{
			Metadata = metadata;
		}

		protected BritezaSound(string identifier, byte[] data, SoundMetadata metadata = null) : base(identifier, data)
		{
			Metadata = metadata;
		}

		protected BritezaSound(string identifier, Func<byte[]> dataProvider, SoundMetadata metadata, bool retainData = true) : base(identifier, dataProvider, retainData)
		{
			Metadata = metadata;
		}

		public SoundMetadata Metadata { get; }
	}
}
