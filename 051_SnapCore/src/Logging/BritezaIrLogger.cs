/*
 * Bridges the abstraction component's ILogger to Microsoft.Extensions.Logging by mapping Info,
 * Warning, Error and Trace one-to-one onto the matching log levels.
 */
using System;
using Microsoft.Extensions.Logging;
using Briteza.IrAbstractionComponent.Logging;

namespace Snap.Core.Logging
{
	public class BritezaIrLogger : Briteza.IrAbstractionComponent.Logging.ILogger
	{
		/// <summary>
		/// Fully qualified because both imported namespaces define an ILogger type.
		/// </summary>
		private readonly Microsoft.Extensions.Logging.ILogger _logger;

		public BritezaIrLogger(ILogger<BritezaIrLogger> logger)
		{
			_logger = logger;
		}

		#region Implementation of ILogger

		/// <inheritdoc />
		public void Info(string message)
		{
			// The message is passed as the format template, so braces in it are read as
			// placeholders.
			_logger.LogInformation(message);
		}

		/// <inheritdoc />
		public void Warning(string message)
		{
			_logger.LogWarning(message);
		}

		/// <inheritdoc />
		public void Error(Exception e, string message = null)
		{
			_logger.LogError(e, message);
		}

		/// <inheritdoc />
		public void Trace(string message)
		{
			_logger.LogTrace(message);
		}

		#endregion Implementation of ILogger
	}
}
