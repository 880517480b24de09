/*
 * Pairs a result value with an optional error, where a null error means success. A BritezaError
 * holds a message key, the message text resolved through Localizer for Strings.Culture (optionally
 * formatted with arguments), and the exception it was built from. FactoryError turns an exception
 * chain into such an error with a caller-supplied factory.
 */
using Snap.Core.Locale;

namespace Snap.Core.Common
{
	public class BritezaError
	{
		public BritezaError(string errorMessageKey, System.Exception exception = null)
		{
			ErrorMessageKey = errorMessageKey;
			// The text is resolved once here, so a later change of Strings.Culture does not
			// re-translate an existing error.
			ErrorMessage = Localizer.Instance.Localize(ErrorMessageKey, Strings.Culture);
			TranslatedException = exception;
		}

		public BritezaError(string errorMessageKey, System.Exception exception, params object[] formatObjects)
		{
			ErrorMessageKey = errorMessageKey;
			var errorMessage = Localizer.Instance.Localize(ErrorMessageKey, Strings.Culture);
			// The localized text is the composite format string, so placeholders such as {0} in it
			// are filled from formatObjects in order.
			ErrorMessage = string.Format(errorMessage, formatObjects);
			TranslatedException = exception;
		}
		public string ErrorMessageKey { get; protected set; }

		public string ErrorMessage { get; protected set; }

		public System.Exception TranslatedException { get; }

		/// <summary>
		/// Uses the provided factory to create an error from the exception or one of its inner exceptions.
		/// </summary>
		/// <returns>The BritezaError if one is created from the exception</returns>
		public static BritezaError FactoryError(System.Func<System.Exception, BritezaError> errorFactory,
			System.Exception e)
		{
			if (errorFactory == null)
			{
				return null;
			}

			BritezaError error = null;
			
			// Walks from the outer exception inward through InnerException and stops at the first
			// non-null factory result, so an outer match wins over inner ones; if none match, or e
			// is null, null is returned.
			for(; e != null; e = e.InnerException)
			{
				error = errorFactory(e);
				if (error != null)
				{
					break;
				}
			}

			return error;
		}
	}

	public class OperationResult<T>
	{
		public OperationResult(T value, BritezaError error)
		{
			Value = value;
			Error = error;
		}

		/// <summary>
		/// Success depends only on Error; Value is stored either way and may hold a default on
		/// failure.
		/// </summary>
		public bool Success => Error == null;

		public T Value { get; }

		public BritezaError Error { get; }
	}
}
