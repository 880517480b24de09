/*
 * Runs asynchronous IR operations and turns any exception they throw into a BritezaError rather
 * than letting it propagate. FactoryError maps recognized IR exception types to error-code
 * strings, and the wrappers fall back to the unknown code.
 */
using System;
using System.Threading.Tasks;
using Snap.Core.Locale;
using Briteza.IrAbstractionComponent.Exceptions;

namespace Snap.Core.Common
{
  public static class IrUtilities
  {
    /// <summary>
    /// On failure the result stays default(T), so callers must check the error rather than the
    /// value.
    /// </summary>
    public static async Task<OperationResult<T>> TryIrOperation<T>(Func<Task<T>> operation)
    {
      T result = default;
      BritezaError error = null;

      try
      {
        result = await operation();
      }
      catch (Exception ex)
      {
        error = FactoryError(ex) ?? new BritezaError(Strings.IrErrorCode_Unknown, ex);
      }

      return new OperationResult<T>(result, error);
    }

    /// <summary>
    /// Returns null when the operation completes without throwing.
    /// </summary>
    public static async Task<BritezaError> TryIrOperation(Func<Task> operation)
    {
      BritezaError error = null;

      try
      {
        await operation();
      }
      catch (Exception ex)
      {
        error = FactoryError(ex) ?? new BritezaError(Strings.IrErrorCode_Unknown, ex);
      }

      return error;
    }

    /// <summary>
    /// The type checks use is, so a subclass of a listed exception maps to that same code; any
    /// other exception gets the unknown code.
    /// </summary>
    public static BritezaError FactoryError(Exception e)
    {
      if (e is PortClosedOrUnavailableException)
      {
        return new BritezaError("IrErrorCode_PortClosedOrUnavailable", e);
      }
      else if (e is ChipNotFoundException)
      {
        return new BritezaError("IrErrorCode_ChipNotFound", e);
      }
      else if (e is SignalFormatException)
      {
        return new BritezaError("IrErrorCode_SignalFormat", e);
      }
      else if (e is UnexpectedReadDataException)
      {
        return new BritezaError("IrErrorCode_UnexpectedReadData", e);
      }
      else if (e is AlreadyLearningException)
      {
        return new BritezaError("IrErrorCode_AlreadyLearning", e);
      }
      else if (e is AlreadyContinuousSendingException)
      {
        return new BritezaError("IrErrorCode_AlreadyContinuousSending", e);
      }
      else
      {
        return new BritezaError("IrErrorCode_Unknown", e);
      }
    }

  }
}
