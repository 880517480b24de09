/*
 * Exception types that can travel inside a service response body as JSON. Their JsonConstructor
 * parameters match their property names, so MaybeTranslateQuadaDorException can rebuild them, and
 * each one maps to its own text key.
 */
namespace Snap.Core.Common
{
	using System;
	using Newtonsoft.Json;

	[JsonObject]
	public class ProductException : Exception
	{
		[JsonConstructor]
		public ProductException(string product, string message) : base(message)
		{
			Product = product;
		}

		public string Product { get; }
	}

	[JsonObject]
	public class FilenameNullException : Exception
	{
		public FilenameNullException()
		{
		}
	}

	[JsonObject]
	public class InvalidShareRequestException : Exception
	{
		[JsonConstructor]
		public InvalidShareRequestException(int shareRequestId, string message) : base(message)
		{
			ShareRequestId = shareRequestId;
		}

		public int ShareRequestId { get; }
	}

	[JsonObject]
	public class NoAvailableImageSearchApiException : Exception
	{
		public NoAvailableImageSearchApiException()
		{
		}
	}
}
