/*
 * Runs account-service operations and turns any exception they throw into a BritezaError that
 * carries a localized text key, logging it along the way. TryOperation awaits the operation and
 * catches cancellation first, mapping it to the user-cancelled key. Every other exception goes
 * through FactoryError. Its local mapper first calls MaybeTranslateQuadaDorException to rebuild a
 * typed exception from a Refit ApiException body, then picks a key by exception type.
 * SerializeExceptionResponse writes the same ExceptionType and Exception JSON pair that the
 * translation reads back. The logger is static shared state, resolved lazily from the IoC
 * container.
 */
using Tx = Snap.Core.Locale.Strings;

namespace Snap.Core.Common
{
	using System;
	using System.Net;
	using System.Net.Http;
	using System.Threading.Tasks;
	using Microsoft.Extensions.Logging;
	using Newtonsoft.Json;
	using Newtonsoft.Json.Linq;
	using Refit;
	using Snap.Core.Ioc;

	/// <summary>
	/// Helpers for account-service calls: running an operation and mapping its exception to a
	/// BritezaError carrying a text key.
	/// </summary>
	public static class QuadaDor
	{
		public const string UserAgentPrefix = "com.zalreria";

		private static ILogger Logger => _logger.Value;

		/// <summary>
		/// Returns false for a null or empty agent. Otherwise it returns true when the agent starts
		/// with UserAgentPrefix in any letter case.
		/// </summary>
		public static bool IsZalreRiaUserAgent(string userAgent)
		{
			return !string.IsNullOrEmpty(userAgent) && userAgent.StartsWith(UserAgentPrefix, StringComparison.OrdinalIgnoreCase);
		}

		/// <summary>
		/// On success this returns the operation's value with a null error. On failure it returns
		/// default(T) together with the error, so callers must check the error rather than rely on
		/// the value.
		/// </summary>
		public static async Task<OperationResult<T>> TryOperation<T>(Func<Task<T>> operation)
		{
			var result = default(T);
			BritezaError error = null;

			try
			{
				result = await operation();
			}
			catch(TaskCanceledException e)
			{
				// TaskCanceledException is caught before the general handler, so cancellation is
				// logged at information level as a user cancel. It never reaches the factory,
				// where it would map to the timeout key.
				Logger.LogInformation("Operation was cancelled.");
				error = new BritezaError(nameof(Tx.QuadaDorErrorCode_UserCancelled), e);
				return new OperationResult<T>(result, error);
			}
			catch(Exception e)
			{
				// Try both the local and global factory
				error = BritezaError.FactoryError(InternalFactoryError, e) ?? new BritezaError(nameof(Tx.QuadaDorErrorCode_Unknown), e);

				if(error.ErrorMessageKey == nameof(Tx.QuadaDorErrorCode_CheckConnection))
				{
					Logger.LogError(error.TranslatedException, e.Message);
				}
				else
				{
					Logger.LogError(error.TranslatedException, e.Message);
				}
			}

			return new OperationResult<T>(result, error);
		}

		/// <summary>
		/// Func to catch tasks that doesn't return anything.
		/// </summary>
		public static async Task<BritezaError> TryOperation(Func<Task> operation)
		{
			// Returns null when the operation completes and the mapped error otherwise; there is
			// no value to return.
			BritezaError error = null;

			try
			{
				await operation();
			}
			catch(TaskCanceledException e)
			{
				Logger.LogInformation("Operation was cancelled.");
				error = new BritezaError(nameof(Tx.QuadaDorErrorCode_UserCancelled), e);
				return error;
			}
			catch(Exception e)
			{
				// Uses the same mapping as the generic overload, falling back to the unknown key
				// when no mapping matches.
				error = FactoryError(e) ?? new BritezaError(nameof(Tx.QuadaDorErrorCode_Unknown), e);

				Logger.LogError(error.TranslatedException, e.Message);
			}

			return error;
		}

		/// <summary>
		/// Hands InternalFactoryError to BritezaError.FactoryError. TryOperation substitutes the
		/// unknown key whenever this returns null.
		/// </summary>
		public static BritezaError FactoryError(Exception e)
		{
			return BritezaError.FactoryError(InternalFactoryError, e);
		}

		/// <summary>
		/// Maps an exception to a text key by its type, after translating a Refit error body, and
		/// returns null for types not listed. Example: an ApiException whose body names a
		/// ProductException is rebuilt as that type and yields the invalid-product key. An
		/// HttpRequestException or IOException yields the check-connection key.
		/// </summary>
		private static BritezaError InternalFactoryError(Exception e)
		{
			BritezaError error = null;
			e = MaybeTranslateQuadaDorException(e);

			// Note the order here. Since AuthorizationException inherits from QuadaDorGeneralException
			// the more specific version must come first
			if(e is UnregisteredEmailsException)
			{
				var unregisteredEmailsException = (UnregisteredEmailsException)e;
				// Joins the rejected addresses with a comma and a space, and passes the result to
				// BritezaError as an extra argument for the text.
				var invalidEmailString = string.Join(", ", unregisteredEmailsException.InvalidEmails);
				error = new BritezaError(nameof(Tx.UnregisteredQuadaDorEmail), e, invalidEmailString);
			}
			else if(e is AuthorizationException)
			{
				var authException = (AuthorizationException)e;

				// Any reason not listed below falls to the combined user-name-or-password key.
				switch(authException.Reason)
				{
					case AuthorizationErrorReason.InvalidUserName:
						error = new BritezaError(nameof(Tx.QuadaDorErrorCode_BadUserName), e);
						break;

					case AuthorizationErrorReason.InvalidPassword:
						error = new BritezaError(nameof(Tx.QuadaDorErrorCode_BadPassword), e);
						break;

					case AuthorizationErrorReason.EmailAddressInUse:
						error = new BritezaError(nameof(Tx.QuadaDorErrorCode_EmailAddressInUse), e);
						break;

					case AuthorizationErrorReason.NoToken:
						error = new BritezaError(nameof(Tx.QuadaDorErrorCode_NoToken), e);
						break;

					default:
						error = new BritezaError(nameof(Tx.QuadaDorErrorCode_BadUserNameOrPassword), e);
						break;
				}
			}
			else if(e is QuadaDorGeneralException)
			{
				error = new BritezaError(nameof(Tx.QuadaDorErrorCode_Unknown), e);
			}
			else if(e is DeviceException)
			{
				error = new BritezaError(nameof(Tx.QuadaDorErrorCode_InvalidDevice), e);
			}
			else if(e is ProductException)
			{
				error = new BritezaError(nameof(Tx.QuadaDorErrorCode_InvalidProduct), e);
			}
			else if(e is FilenameNullException)
			{
				error = new BritezaError(nameof(Tx.QuadaDorErrorCode_FilenameNull), e);
			}
			else if(e is HttpRequestException || e is System.IO.IOException)
			{
				error = new BritezaError(nameof(Tx.QuadaDorErrorCode_CheckConnection), e);
			}
			else if(e is OperationCanceledException)
			{
				// A plain OperationCanceledException lands here as a timeout. Its subclass
				// TaskCanceledException is caught earlier in TryOperation and reported as a user
				// cancel.
				error = new BritezaError(nameof(Tx.QuadaDorErrorCode_Timeout), e);
			}
			else if(e is InvalidShareRequestException)
			{
				error = new BritezaError(nameof(Tx.QuadaDorErrorCode_InvalidShareRequest), e);
			}

			return error;
		}

		/// <summary>
		/// Returns null for null and leaves any non-ApiException unchanged. For an ApiException it
		/// returns either a typed exception rebuilt from the JSON body or the ApiException itself.
		/// The body must be an object whose ExceptionType names an exception type and whose
		/// Exception field holds that exception's serialized fields.
		/// </summary>
		public static Exception MaybeTranslateQuadaDorException(Exception e)
		{
			if(e == null)
			{
				return null;
			}

			var apiException = e as ApiException;
			if(apiException != null)
			{
				try
				{
					var content = apiException.Content;

					if(content == null)
					{
						return apiException;
					}

					// JObject.Parse throws on a body that is not a JSON object; the catch below
					// then returns the ApiException unchanged.
					var gt = JObject.Parse(content);

					if(gt == null)
					{
						return apiException;
					}

					var exceptionType = gt["ExceptionType"];

					if(exceptionType == null)
					{
						// A body without ExceptionType on a 401 response becomes a no-token
						// AuthorizationException, so it maps to the no-token key.
						if(apiException.StatusCode == HttpStatusCode.Unauthorized)
						{
							return new AuthorizationException(AuthorizationErrorReason.NoToken,
								apiException.Message);
						}

						return apiException;
					}

					// Type.GetType with a name that has no assembly qualifier looks only in the
					// calling assembly and the core library. That matches what
					// IsKnownExceptionAssembly accepts next.
					var type = Type.GetType(exceptionType.ToString());

					if(type == null || !typeof(Exception).IsAssignableFrom(type) || !IsKnownExceptionAssembly(type))
					{
						return apiException;
					}

					// A missing Exception field throws here, and the catch then returns the
					// ApiException.
					var exception = JsonConvert.DeserializeObject(gt["Exception"].ToString(), type);

					return (Exception)exception;
				}
				catch(Exception)
				{
					return apiException;
				}
			}

			return e;
		}

		/// <summary>
		/// True only for types defined in this assembly or in the assembly that defines
		/// System.Exception.
		/// </summary>
		private static bool IsKnownExceptionAssembly(Type type)
		{
			return type.Assembly == typeof(QuadaDor).Assembly || type.Assembly == typeof(Exception).Assembly;
		}

		/// <summary>
		/// Writes the same {ExceptionType, Exception} shape that MaybeTranslateQuadaDorException
		/// reads. Returns null when either argument is null.
		/// </summary>
		public static string SerializeExceptionResponse(Exception exception, QuadaDorExceptionContractResolver resolver)
		{
			if(exception == null || resolver == null)
			{
				return null;
			}

			// The resolver decides which members are written. With
			// QuadaDorExceptionContractResolver, Message is the only base Exception member kept.
			var settings = new JsonSerializerSettings
			{
				Formatting = Formatting.None,
				ContractResolver = resolver
			};

			try
			{
				return JsonConvert.SerializeObject(new QuadaDorExceptionResponse(exception), settings);
			}
			catch(Exception e)
			{
				// If the exception itself can't be serialized, the failure's message is wrapped in
				// a plain Exception. The reader then sees System.Exception as the type, carrying
				// that message.
				return JsonConvert.SerializeObject(new QuadaDorExceptionResponse(new Exception(e.Message)), settings);
			}
		}

		#region Support Classes

		/// <summary>
		/// The wire shape. ExceptionType holds the full type name from GetType().ToString(), which
		/// Type.GetType can resolve when reading, and Exception holds the object itself.
		/// </summary>
		private class QuadaDorExceptionResponse
		{
			public QuadaDorExceptionResponse(Exception exception)
			{
				Exception = exception;
				ExceptionType = exception.GetType().ToString();
			}

			public string ExceptionType { get; }
			public Exception Exception { get; }
		}

		#endregion

		#region Fields

		/// <summary>
		/// Created on first use, so the IoC provider must be able to resolve ILoggerFactory before
		/// the first error or cancellation is logged.
		/// </summary>
		private static readonly Lazy<ILogger> _logger =
			new Lazy<ILogger>(() => CoreIoc.Provider.Resolve<ILoggerFactory>().CreateLogger(typeof(QuadaDor)));

		#endregion
	}
}
