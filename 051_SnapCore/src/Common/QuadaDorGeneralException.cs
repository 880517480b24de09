/*
 * Service exception carrying only a message. It maps to the unknown text key unless a more
 * specific subclass is matched first.
 */
namespace Snap.Core.Common
{
	using System;
	using Newtonsoft.Json;

	public class QuadaDorGeneralException : Exception
	{
		public QuadaDorGeneralException(string message) : base(message)
		{
		}
	}
}
