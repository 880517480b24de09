using System;
using System.Diagnostics;
using System.Linq;
using System.Security.Cryptography;

namespace Snap.Core.Common
{
	/// <inheritdoc />
	public abstract class BritezaData : IBritezaData
	{
		/// <summary>
		/// One SHA-1 instance serves every identifier. SHA-1 yields a 20-byte digest, which Base64
		/// encodes to 28 characters.
		/// </summary>
		private static readonly SHA1 Sha1Hasher = SHA1.Create();
		/// <summary>
		/// Only the lazy-loading constructor can turn this off; the other two constructors hold
		/// their data strongly.
		/// </summary>
		private readonly bool _retainData = true;

		private byte[] _data;
		private Func<byte[]> _dataProvider;
		/// <summary>
		/// Holds lazily loaded data only when _retainData is false. The garbage collector may then
		/// reclaim it, and the next read calls the provider again.
		/// </summary>
		private WeakReference<byte[]> _weakDataRef;

		protected BritezaData(byte[] data, string qualifier)
		{
			// The identifier comes from the content, so equal bytes with the same qualifier always
			// give the same identifier. A null array makes ComputeHash throw
			// ArgumentNullException.
			Identifier = ComputeHashIdentifier(data, qualifier);
			_data = data;
		}

		/// <summary>
		/// The identifier is taken as given and is not checked against the data.
		/// </summary>
		protected BritezaData(string identifier, byte[] data)
		{
			Identifier = identifier;
			_data = data;
		}

		protected BritezaData(string identifier, Func<byte[]> dataProvider, bool retainData = true)
		{
			_retainData = retainData;
			_dataProvider = dataProvider;
			// NOTE, following assert relies on IBritezaData.Identifier being carried exlicitly in the .tdxp
			// depending some day that this is more detectable, in order to discourage this pattern.
			Debug.Assert(identifier != null, "Note, identifier = \"" + identifier + "\" which means this sound is lazy-loaded.  This means that Data() is loaded from disk.  With this configuration, this sound must be explicity carried in the .tdxp in order for the content to be restored, correctly.");
			Identifier = identifier;
		}

		/// <inheritdoc />
		public virtual string Identifier { get; }

		/// <inheritdoc />
		public abstract IBritezaData DeepCopy();

		/// <inheritdoc />
		public virtual byte[] Data
		{
			get
			{
				// handle the most common case first
				if (_data != null)
				{
					return _data;
				}
				// then handle the second most common case
				if (_weakDataRef != null && _weakDataRef.TryGetTarget(out var usurpedData))
				{
					return usurpedData;
				}
				// third, prepare for lazy initialization
				var result = (byte[])null;
				if (_dataProvider != null)
				{
					// The provider can run more than once: after a null result, and, without
					// retention, each time the weak target has been collected. Each run may return
					// a new array.
					result = _dataProvider();
				}

				// A null result is not cached and the provider is kept, so the next read calls it
				// again.
				if (result == null)
				{
					return null;
				}

				if (_retainData)
				{
					_data = result;
					// The provider is dropped once data is retained, so it returns non-null data
					// at most once.
					_dataProvider = null;
				}
				else
				{
					_weakDataRef = new WeakReference<byte[]>(result);
				}

				return result;
			}
		}

		/// <summary>
		/// Computes a 28-character hash value for the given digital image or sound sample,
		/// and prepends the qualifier (IMG | SND), followed by a single colon, to
		/// the hash value.  this gives us a GUID on one hand but on the other hand,
		/// does not require an internet connection or other infrastructure.
		/// </summary>
		/// <returns>Unique string identifier for the digital image or sound sample.</returns>
		/// <param name="data">Data.</param>
		/// <param name="qualifier">Qualifier.</param>
		public static string ComputeHashIdentifier(byte[] data, string qualifier)
		{
			// With qualifier "IMG" the result is "IMG:" plus 28 Base64 characters, 32 in all. The
			// hash part may contain '+' and '/', and it ends in one '='.
			string hash;
			lock (Sha1Hasher)
			{
				hash = Convert.ToBase64String(Sha1Hasher.ComputeHash(data));
			}
			return qualifier + ":" + hash;
		}

		/// <inheritdoc />
		public bool Equals(IBritezaData other)
		{
			// Matching identifiers settle equality without touching Data, and two null identifiers
			// also match. Only when identifiers differ is Data read, which can run a lazy provider
			// on either side.
			if (other == null)
			{
				return false;
			}

			// See if our identifiers match, typical case is just compare identifiers and be done.
			if (String.Equals(Identifier, other.Identifier, StringComparison.Ordinal))
			{
				return true;
			}

			// check if both are null (empty) then they are equal
			if (other.Data == null && Data == null)
			{
				// Both sides without data compare equal even when their identifiers differ.
				return true;
			}

			// if one is null, then they are not equal
			if (other.Data == null || Data == null)
			{
				return false;
			}

			// check if byte arrays are equal
			return Data.SequenceEqual(other.Data);
		}

		/// <inheritdoc />
		public override bool Equals(Object obj)
		{
			var other = obj as IBritezaData;
			if (other == null)
			{
				return false;
			}

			return Equals(other);
		}

		/// <inheritdoc />
		public override int GetHashCode()
		{
			// A null identifier hashes to 0.
			return Identifier?.GetHashCode() ?? 0;
		}

		/// <inheritdoc />
		public override string ToString()
		{
			// Null when the object was built with a null identifier.
			return Identifier;
		}
	}
}
