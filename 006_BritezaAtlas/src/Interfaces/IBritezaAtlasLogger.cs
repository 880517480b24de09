/*
 * Logging contract for info, warning and trace messages, plus errors that carry an exception and
 * an optional message.
 */
using System;

namespace Briteza.Atlas.Interfaces
{
	public interface IBritezaAtlasLogger
	{
		void Info(string message);

		void Warning(string message);

		void Error(Exception e, string message = null);

		void Trace(string message);
	}
}
