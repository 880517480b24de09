// Stand-in for the QLM licence client (not served): the server error codes its callers map.
namespace QlmLicenseLib
{
    /// <summary>
    /// Error code of a licence server answer.
    /// </summary>
    public enum EServerErrorCode
    {
        QLM_OK,
        QLM_AuthenticationFailed,
        QLM_AuthenticationParseError,
        QLM_DiagnosticError,
        QLM_GenerateLicenseFilesFailed,
        QLM_HardwareAddressError,
        QLM_INET_ConnectionFailedError,
        QLM_INET_InternetError,
        QLM_INET_TimeoutError,
        QLM_InternalError,
        QLM_InvalidComputerID,
        QLM_InvalidComputerIDGracePeriodExpired,
        QLM_InvalidConstraint,
        QLM_InvalidCustomerNumber,
        QLM_InvalidDate,
        QLM_InvalidEmailAddress,
        QLM_InvalidKey,
        QLM_InvalidLicenseExpirationDate,
        QLM_InvalidLicenseType,
        QLM_InvalidMethodName,
        QLM_InvalidParameter,
        QLM_InvalidParameterSkipCheck,
        QLM_InvalidProduct,
        QLM_InvalidProductEval,
        QLM_InvalidProductExpDisabled,
        QLM_InvalidProductExpired,
        QLM_InvalidProductFull,
        QLM_InvalidProductFullDisabled,
        QLM_InvalidProductOveruse,
        QLM_InvalidProductTooEarly,
        QLM_InvalidProductTypeFeatures,
        QLM_InvalidProductTypeTrialExpiresValue,
        QLM_InvalidProductVM,
        QLM_InvalidRequest,
        QLM_InvalidResponse,
        QLM_InvalidRuntimeLicense,
        QLM_MaxRemovealEventsReached,
        QLM_MaximumRequestsReached,
        QLM_MissingParameter,
        QLM_NoMatchingProducts,
        QLM_ReleaseExceeded,
        QLM_SQLFunctionError,
        QLM_SQLInsertError,
        QLM_SQLQueryError,
        QLM_SQLUpdateError,
        QLM_SystemError,
        QLM_UnknownComputerType,
        QLM_UnknownLicenseType,
        QLM_VirtualMachineCountroll
    }
}
