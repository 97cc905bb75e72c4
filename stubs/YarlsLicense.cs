// Stand-in for the Yarls licence service (its client library and licence server), which cannot be
// had. It always refuses: no licence is ever found, activated, bound or fetched, no update is
// offered, and no key or licence file is made. No answer is YL_SUCCESS.
using System;
using System.IO;
using JALRIVIO.JPEGMini.Common;
using JALRIVIO.JPEGMini.Common.YarlsLicense.Utils;

namespace JALRIVIO.JPEGMini.Common.YarlsLicense
{
    public static class YL_Defines
    {
        public enum ResultCode
        {
            YL_SUCCESS,
            YL_NO_LICENSE,
            YL_BAD_LICENSE,
            YL_NO_ACTIVATION_CODE,
            YL_NO_INTERNET,
            YL_SERVER_FAILURE,
            YL_SIGNATURE_FAILURE,
            YL_PRODUCT_ID_MISSMATCH,
            YL_LICENSE_EXPIRED,
            YL_LICENSE_NOT_BOUND,
            YL_BIND_QOUTA_EXCEEDED,
            YL_LICENSE_CORRUPT_PAYLOAD,
            YL_BIND_FAILED,
            YL_REFETCH_AFTER_BIND_FAILED,
            YL_UNBIND_FAILED,
            YL_BAD_MACHINE_ID,
            YL_INTERNAL_ERROR,
            YL_LICENSE_FREE_UPDATES_EXPIRED,
        }

        /// <summary>
        /// The stand-in has no settings to override.
        /// </summary>
        public static void UseOverrides()
        {
        }

        public static void StartupLog()
        {
            LoggerService.Current.LogInfo($"licence stand-in, product id = {YarlsConstants.JPEGMINI_YARLS_PRODUCT_ID}");
        }

        public static string StringWithYLResultCode(ResultCode code)
        {
            return $"{code} ({(int)code})";
        }
    }

    public class YL_UpdateInfo
    {
        public string UpdateUrl { get; set; }
        public string UpdateVersion { get; set; }
    }

    public class YL_ActivationManager
    {
        public static YL_ActivationManager Current { get; } = new YL_ActivationManager();

        public bool IsActivated => false;

        public bool IsActivatedButExpired => false;

        public void Reactivate()
        {
        }

        public void VerifyLicense()
        {
        }

        public void ProcessActivation(string code, Action<YL_Defines.ResultCode> callback)
        {
            callback(YL_Defines.ResultCode.YL_BAD_LICENSE);
        }

        /// <summary>
        /// Answers null: there is no update info.
        /// </summary>
        public void ProcessCheckUpdate(Action<object> callback)
        {
            callback(null);
        }

        public void ProcessIgnoreCurrentUpdate(Action<bool> callback)
        {
            callback(false);
        }
    }

    public static class YL_LicensingSequence
    {
        public static YL_Defines.ResultCode Check_License()
        {
            return YL_Defines.ResultCode.YL_NO_LICENSE;
        }

        /// <summary>
        /// Nothing is stored: the code could not be bound anyway.
        /// </summary>
        public static void Set_Activation_Code(string code)
        {
        }

        public static void Bind(Action<YL_Defines.ResultCode> callback)
        {
            callback(YL_Defines.ResultCode.YL_BIND_FAILED);
        }

        public static void Re_Fetch_LicenseNonAsync(Action<YL_Defines.ResultCode> callback)
        {
            callback(YL_Defines.ResultCode.YL_NO_LICENSE);
        }
    }
}

namespace JALRIVIO.JPEGMini.Common.YarlsLicense.Utils
{
    public static class YarlsConstants
    {
        public static string JPEGMINI_YARLS_PRODUCT_ID { get; set; }

        public static string JPEGMINI_YARLS_BUILD_DATE => File.GetLastWriteTime(typeof(YarlsConstants).Assembly.Location).ToString("yyyy-MM-dd");

        /// <summary>
        /// The build's version with the given number of fields.
        /// </summary>
        public static string JPEGMINI_BUILD(int fieldCount)
        {
            return typeof(YarlsConstants).Assembly.GetName().Version.ToString(fieldCount);
        }
    }
}
