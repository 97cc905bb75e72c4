/*
 * Translates result codes from the licensing library into the tool's own error codes. Program
 * needs this because the licensing callbacks must write a code that the calling process
 * understands. The method is an extension method, so it is called as result.ConvertToErrorCodes().
 */
using JALRIVIO.JPEGMini.Common.YarlsLicense;

namespace JALRIVIO.JPEGmini.JPEGminiTool.Classes
{
    /// <summary>
    /// Holds no state. The conversion is a pure lookup that the activate, rebind and refetch
    /// callbacks can call at any point.
    /// </summary>
    public static class ErrorInfoConverter
    {
        /// <summary>
        /// Each licensing result maps to exactly one ErrorCodes value, and YL_SUCCESS becomes
        /// NoError. For example, YL_BIND_QOUTA_EXCEEDED gives YarlsBindingQuotaExhausted, and
        /// YL_NO_INTERNET gives YarlsNoConnection.
        /// </summary>
        public static ErrorCodes ConvertToErrorCodes(this YL_Defines.ResultCode yarlsResultCode)
        {
            ErrorCodes errorCode;
            switch (yarlsResultCode)
            {
                case YL_Defines.ResultCode.YL_NO_LICENSE:
                    errorCode = ErrorCodes.Unlicensed;
                    break;
                case YL_Defines.ResultCode.YL_BAD_LICENSE:
                    errorCode = ErrorCodes.YarlsInvalidLicense;
                    break;
                case YL_Defines.ResultCode.YL_NO_ACTIVATION_CODE:
                    errorCode = ErrorCodes.YarlsBadKey;
                    break;
                case YL_Defines.ResultCode.YL_NO_INTERNET:
                    errorCode = ErrorCodes.YarlsNoConnection;
                    break;
                case YL_Defines.ResultCode.YL_SERVER_FAILURE:
                    errorCode = ErrorCodes.YarlsServerError;
                    break;
                // A signature failure yields the same code as YL_BAD_LICENSE, so a reader of the
                // result file cannot tell these two apart.
                case YL_Defines.ResultCode.YL_SIGNATURE_FAILURE:
                    errorCode = ErrorCodes.YarlsInvalidLicense;
                    break;
                case YL_Defines.ResultCode.YL_PRODUCT_ID_MISSMATCH:
                    errorCode = ErrorCodes.YarlsProductIdMismatch;
                    break;
                case YL_Defines.ResultCode.YL_LICENSE_EXPIRED:
                    errorCode = ErrorCodes.YarlsLicenseExpired;
                    break;
                case YL_Defines.ResultCode.YL_LICENSE_NOT_BOUND:
                    errorCode = ErrorCodes.YarlsLicenseNotBound;
                    break;
                case YL_Defines.ResultCode.YL_BIND_QOUTA_EXCEEDED:
                    errorCode = ErrorCodes.YarlsBindingQuotaExhausted;
                    break;
                case YL_Defines.ResultCode.YL_LICENSE_CORRUPT_PAYLOAD:
                    errorCode = ErrorCodes.YarlsLicensePayloadInvalid;
                    break;
                case YL_Defines.ResultCode.YL_BIND_FAILED:
                    errorCode = ErrorCodes.YarlsBindingFailed;
                    break;
                case YL_Defines.ResultCode.YL_REFETCH_AFTER_BIND_FAILED:
                    errorCode = ErrorCodes.YarlsPostModificationRefetchFailed;
                    break;
                case YL_Defines.ResultCode.YL_UNBIND_FAILED:
                    errorCode = ErrorCodes.YarlsUnbindingFailed;
                    break;
                case YL_Defines.ResultCode.YL_BAD_MACHINE_ID:
                    errorCode = ErrorCodes.YarlsInvalidMachineId;
                    break;
                case YL_Defines.ResultCode.YL_INTERNAL_ERROR:
                    errorCode = ErrorCodes.YarlsInternalError;
                    break;
                case YL_Defines.ResultCode.YL_LICENSE_FREE_UPDATES_EXPIRED:
                    errorCode = ErrorCodes.YarlsLicenseFreeUpdatesExpired;
                    break;
                case YL_Defines.ResultCode.YL_SUCCESS:
                    errorCode = ErrorCodes.NoError;
                    break;
                // Any value not listed above falls back to YarlsInternalError instead of throwing,
                // so the caller still receives a code.
                default:
                    errorCode = ErrorCodes.YarlsInternalError;
                    break;
            }

            return errorCode;
        }

    }
}
