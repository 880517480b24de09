/*
 * Exception that carries an AppUpdateError category alongside the usual message and inner
 * exception.
 */
namespace Snap.Core.Services
{
    using System;

    public class UpdateFailedException : Exception
    {
        /// <summary>
        /// Without a message the base Exception supplies its default text, so ErrorType is the only
        /// detail.
        /// </summary>
        public UpdateFailedException(AppUpdateError errorType)
        {
            ErrorType = errorType;
        }
        public UpdateFailedException(string message, AppUpdateError errorType) : base(message)
        {
            ErrorType = errorType;
        }
        public UpdateFailedException(string message, Exception innerException, AppUpdateError errorType) : base(message, innerException)
        {
            ErrorType = errorType;
        }

        public AppUpdateError ErrorType { get; }
    }
}
