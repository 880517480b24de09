/*
 * Adapts the access library's ILog onto a Microsoft.Extensions.Logging logger, forwarding trace
 * and error calls unchanged.
 */
using System;
using Microsoft.Extensions.Logging;
using Briteza.Access;

namespace Snap.Core.Logging
{
	public class BritezaAccessLog : ILog
	{
		private readonly ILogger _logger;

		/// <summary>
		/// Injected as the generic logger, so entries carry this class's category.
		/// </summary>
		public BritezaAccessLog(ILogger<BritezaAccessLog> logger)
		{
			_logger = logger;
		}

		#region Implementation of ILog

		/// <inheritdoc />
		public void Trace(string message)
		{
			_logger.LogTrace(message);
		}

		/// <inheritdoc />
		public void Error(Exception e, string message)
		{
			_logger.LogError(e, message);
		}

		#endregion Implementation of ILog
	}
}
