/*
 * Defines the numeric result codes reported by the tool, grouped by range: general codes from 0,
 * licensing-service codes from 0x64 (100), image processing from 0x3E9 (1001), activation from
 * 0x7D1 (2001), and further licensing-service codes from 0xBC1 (3009).
 */
using JALRIVIO.JPEGmini.Common;
using JALRIVIO.JPEGmini.JPEGminiTool.Certification;
using System.Security.Cryptography;

namespace JALRIVIO.JPEGmini.JPEGminiTool
{
    public enum ErrorCodes
    {
        NoError = 0x0,
        Unlicensed = 0x1,
        BadParameters = 0x2,
        LibInitFailed = 0x3,
        BadDotNetVersion = 0x6,
        CanNotRunDotNetSubprocess = 0x7,

        YarlsBadKey = 0x64,
        YarlsNoConnection = 0x65,
        YarlsServerError = 0x66,
        YarlsInvalidLicense = 0x67,
        YarlsLicenseExpired = 0x68,
        YarlsLicenseFreeUpdatesExpired = 0x69,
        YarlsBindingQuotaExhausted = 0x6a,
        YarlsProductIdMismatch = 0x6b,
        YarlsUnknownError = 0x6c,

        FailedToLoadImageData = 0x3E9,
        /// <summary>
        /// Unassigned members count up from the previous value: ImageNewFailed is 1002, continuing
        /// through WriteFailed at 1010 (0x3F2).
        /// </summary>
        ImageNewFailed,
        InfoFailed,
        RecompressFailed,
        RecompressNegative,
        ImageAlreadyProcessed,
        ImageExeedsMegapixelLimit,
        FileLocked,
        FailedToCreateDestinationDirectory,
        WriteFailed,
        UnsupportedImage = 0x3F6,
        Fileishardlink = 0x3F4,
        /// <summary>
        /// Follows Fileishardlink (0x3F4), so its value is 0x3F5 (1013).
        /// </summary>
        Imageishighlycompressed,

        ServerError = 0x7D1,
        /// <summary>
        /// Counts up from ServerError: ParameterError is 2002, ActivationCodeAlreadyUsed is 2004.
        /// </summary>
        ParameterError,
        InvalidActivationCode,
        ActivationCodeAlreadyUsed,

        YarlsLicenseNotBound = 0xBC1,
        YarlsLicensePayloadInvalid = 0xBC3,
        /// <summary>
        /// Counts up from 0xBC3 (3011): YarlsBindingFailed is 3012 and YarlsInternalError is 3016.
        /// </summary>
        YarlsBindingFailed,
        YarlsPostModificationRefetchFailed,
        YarlsUnbindingFailed,
        YarlsInvalidMachineId,
        YarlsInternalError,
    }
}
