/*
 * Exposes a Microsoft.Extensions.Logging logger through the shared library's ILogger, so shared
 * code writes into the host's logging pipeline. Fatal maps to the Critical level, and the Warn,
 * Error and Fatal methods pass their optional exception through.
 */
using System;
using Microsoft.Extensions.Logging;
using Briteza.Shared.Common.Logging;

namespace Snap.Core.Logging;

internal class BritezaSharedLogger : Briteza.Shared.Common.Logging.ILogger
{
	private readonly Microsoft.Extensions.Logging.ILogger _logger;

	/// <summary>
	/// Takes the non-generic logger, so whoever constructs this picks the category.
	/// </summary>
	public BritezaSharedLogger(Microsoft.Extensions.Logging.ILogger logger)
	{
		_logger = logger;
	}

	#region Implementation of ILogger

	/// <inheritdoc />
	public void Trace(string message, string callingMethod = "")
	{
		_logger.LogTrace(message);
	}

	/// <inheritdoc />
	public void Debug(string message, string callingMethod = "")
	{
		_logger.LogDebug(message);
	}

	/// <inheritdoc />
	public void Info(string message, string callingMethod = "")
	{
		_logger.LogInformation(message);
	}

	/// <inheritdoc />
	public void Warn(string message, Exception? exception = null, string callingMethod = "")
	{
		_logger.LogWarning(exception, message);
	}

	/// <inheritdoc />
	public void Error(string message, Exception? exception = null, string callingMethod = "")
	{
		// A null exception logs only the message.
		_logger.LogError(exception, message);
	}

	/// <inheritdoc />
	public void Fatal(string message, Exception? exception = null, string callingMethod = "")
	{
		_logger.LogCritical(exception, message);
	}

	#endregion Implementation of ILogger
}
