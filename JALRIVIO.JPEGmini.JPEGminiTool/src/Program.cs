/*
 * Runs one licensing or image action per launch, chosen by command-line switches, and reports the
 * outcome as a numeric code in the file named by -result. Startup takes a named mutex while
 * setting the log path, logs the arguments with the activation code masked, reads -result and
 * -action, runs certification checks, and then starts the licensing library before dispatching the
 * action. Most asynchronous licensing and processing calls finish through a callback that writes
 * the result file, while the main thread blocks on an event until that callback fires. After
 * dispatch, a named system event is signalled so that a waiting native process can continue. Flags
 * set during argument parsing and the shared statistics store are read later by the report
 * writers.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading;
using JALRIVIO.JpegMini.Common;
using JALRIVIO.JPEGMini.Common;
using JALRIVIO.JPEGmini.Common.Certification;
using JALRIVIO.JPEGmini.JPEGminiTool.Certification;
using JALRIVIO.JPEGMini.Common.Utils;
using JALRIVIO.JPEGMini.Common.YarlsLicense.Utils;
using JALRIVIO.JPEGMini.Common.YarlsLicense;
using Environment = System.Environment;
using JALRIVIO.JPEGmini.JPEGminiTool.Classes;
using JALRIVIO.JPEGmini.BL;
using System.IO;

namespace JALRIVIO.JPEGmini.JPEGminiTool
{
    internal static class Program
    {
        /// <summary>
        /// These are the values accepted after -action. Matching in ProcessAction is exact and
        /// case-sensitive.
        /// </summary>
        private const string ActionTypeActivate = "activate";
        private const string ActionTypeCheck = "check";
        private const string ActionTypeCheckForUpdates = "check-for-updates";
        private const string ActionTypeIgnoreUpdate = "ignore-update";
        private const string ActionTypeRebind = "rebind";
        private const string ActionTypeRefetch = "refetch";
        private const string ActionTypeResetSession = "reset-session";
        private const string ActionTypeProcess = "process";
        /// <summary>
        /// These are switch names. Each switch takes its value from the argument that follows it,
        /// as read by GetValue.
        /// </summary>
        private const string ResultParam = "-result";
        private const string ActionParam = "-action";
        private const string FullInfo = "-full-info";
        private const string RemoveMetadata = "-remove-metadata";
        /// <summary>
        /// An option switch counts as on only when its value is exactly this string, in the same
        /// case.
        /// </summary>
        private const string OptionIsOn = "YES";

        private const string CodeParam = "-code";
        private const string PathParam = "-path";

        private const string SkipVersion = "SkipVersion";

        /// <summary>
        /// Set from -full-info. It makes ReportStatus append a key:value statistics string instead
        /// of writing only the bare code.
        /// </summary>
        private static bool _isFullInfo;
        private static ulong _savedInput;
        private static ulong _savedTotalInput;
        /// <summary>
        /// Set from -remove-metadata during parsing, and possibly again in the process action. The
        /// value is passed to the photo manager.
        /// </summary>
        private static bool _removeMetadata;
        /// <summary>
        /// Statistics store shared by UpdateStatistic, ReportStatus and ResetCounters. It is
        /// created when first needed, or replaced after a successful process run.
        /// </summary>
        static DataPersistant _dataPersistant;

        /// <summary>
        /// A named system mutex, so that separate tool processes take turns when setting up the log
        /// path.
        /// </summary>
        private static System.Threading.Mutex _syncLogObject;

        private const string AppLogName = "JPEGMiniPluginLog";

        [SuppressMessage("ReSharper", "ExceptionNotDocumented")]
        [STAThread]
        private static void Main(string[] args)
        {
            // The outcome reaches the caller through the result file that Init writes, not through
            // an exit code.
            Init(args);
        }

        private static bool Init(string[] args)
        {
            // The mutex must exist before SetLogPath runs, because SetLogPath locks it.
            _syncLogObject = new System.Threading.Mutex(false, AppLogName);
            SetLogPath();
            LoggerService.Current.LogInfo("Work started");

            // The check is registered before Validate runs. Argument parsing sits between the two
            // steps so that a validation failure can still be written to the result file.
            CertificationValidator.Current.AddChecks(new List<ICertificationCheck> { new ParentCertificationCheck() });

            string resultPath;
            string action;
            // Without -result nothing can be reported, so this returns without writing anything.
            // Without -action, GetArguments writes BadParameters before returning false.
            if (!GetArguments(args, out resultPath, out action))
            {
                return false; // error during file-path arguments   
            }

            if (!CertificationValidator.Current.Validate())
            {
                LoggerService.Current.LogFatal("Validation failed");
                ReportStatus(ErrorCodes.LibInitFailed, resultPath);
                return false;
            }

            // Licensing must be started before ProcessAction, which reads activation and expiry
            // state first.
            InitYarls();
            // do the requested action
            ProcessAction(action, args, resultPath);
            // This is reached only after an action has been dispatched. The early returns above
            // skip the signal.
            SignaleNativeProcFinished();
            
            return true;
        }

        private static void SignaleNativeProcFinished()
        {
            bool createdNew;
            // open an event to wake up the native sub process that wait for it closely.
            EventWaitHandle eventHandle = new EventWaitHandle(false, EventResetMode.ManualReset, "JPEGMINI_TOOL_PROC_SYNC", out createdNew);
            LoggerService.Current.LogInfo($"wait event created = {createdNew}");
            // createdNew is true when no other process had this event open, so nobody is waiting
            // and the handle is closed without signalling. Otherwise the existing event is set,
            // and because it is manual-reset it stays signalled for the waiter.
            if (createdNew)
            {
                eventHandle.Close();
                return;
            }
            else
            {
                eventHandle.Set();
            }
        }

        private static bool GetArguments(string[] args, out string resultPath, out string action)
        {
            // Only the masked copy is logged, so the value after -code is not written to the log.
            // The real args still hold the code for the later GetValue lookups.
            var loggedArgs = MaskSecrets(args);
            LoggerService.Current.LogInfo("Logging arguments:");
            LoggerService.Current.LogInfo(loggedArgs.Aggregate(string.Empty, (current, arg) => current + (arg + " ")));

            resultPath = GetValue(args, ResultParam);
            action = GetValue(args, ActionParam);

            if (resultPath == null)
            {
                LoggerService.Current.LogDebug("missing -result param");
                return false;
            }

            if (action == null)
            {
                LoggerService.Current.LogDebug("missing -action param");
                ReportStatus(ErrorCodes.BadParameters, resultPath);
                return false;
            }

            // Each flag is on only when its switch is followed by exactly YES. A missing switch or
            // any other value leaves it off.
            _isFullInfo = ConvertArgument(GetValue(args, FullInfo));
            _removeMetadata = ConvertArgument(GetValue(args, RemoveMetadata));

            LoggerService.Current.LogDebug($"Started JPEGminiTool version [{ProductInfo.CurrentVersion}]");

            if (LoggerService.Current.IsAtDebugLevel)
            {
                var argsString = string.Empty;
                foreach (var arg in loggedArgs)
                {
                    argsString += arg;
                    argsString += ",";
                }
                LoggerService.Current.LogDebug($"arguments: [{argsString}]");
            }

            return true;
        }

        private static string[] MaskSecrets(string[] args)
        {
            // The array is cloned so the caller's array is not changed. Replacing one element of
            // the copy leaves the original strings in place.
            var masked = (string[])args.Clone();
            var index = IndexOf(masked, CodeParam);
            // Only the first -code is masked, and only when a value follows it.
            if (index != -1 && index + 1 < masked.Length)
            {
                masked[index + 1] = "***";
            }

            return masked;
        }

        private static bool ConvertArgument(string arg)
        {
            return !string.IsNullOrEmpty(arg) && arg.Equals(OptionIsOn);
        }

        private static bool ProcessAction(string action, string[] args, string resultPath)
        {
            LoggerService.Current.LogInfo($"action :{action} result path {resultPath}");
            // Expiry is checked before dispatch, so while the license is activated but expired
            // every action, including reset-session and check-for-updates, reports
            // YarlsLicenseExpired.
            if (YL_ActivationManager.Current.IsActivatedButExpired)
            {
                ReportStatus(ErrorCodes.YarlsLicenseExpired, resultPath);
                return false;
            }

            switch (action)
            {
                case ActionTypeCheck:
                    CheckLicense(resultPath);
                    break;
                case ActionTypeActivate:
                    {
                        var code = GetValue(args, CodeParam);

                        if (code == null)
                        {
                            LoggerService.Current.LogError("missing -code param");
                            ReportStatus(ErrorCodes.BadParameters, resultPath);
                            return false;
                        }

                        // Spaces are stripped from the activation code here. The rebind branch
                        // below passes its code unchanged.
                        Activate(code.Replace(" ", ""), resultPath);
                    }
                    break;
                case ActionTypeProcess:
                    {
                        var path = GetValue(args, PathParam);
                        if (path == null)
                        {
                            LoggerService.Current.LogError("missing -path param");
                            ReportStatus(ErrorCodes.BadParameters, resultPath);
                            return false;
                        }

                        // This re-reads a switch that GetArguments already parsed. It can only
                        // turn the flag on, never off.
                        var metadata = GetValue(args, RemoveMetadata);

                        if (metadata != null && metadata == OptionIsOn)
                        {
                            _removeMetadata = true;
                        }

                        Process(path, resultPath);
                    }
                    break;
                case ActionTypeCheckForUpdates:
                    CheckUpdate(resultPath);
                    break;
                case ActionTypeIgnoreUpdate:
                    IgnoreNextUpdate(resultPath);
                    break;
                case ActionTypeRebind:
                    {
                        var code = GetValue(args, CodeParam);
                        if (code == null)
                        {
                            LoggerService.Current.LogError("missing -code param");
                            ReportStatus(ErrorCodes.BadParameters, resultPath);
                            return false;
                        }

                        ReBind(code, resultPath);
                    }
                    break;
                case ActionTypeRefetch:
                    RefetchLicense(resultPath);
                    break;
                case ActionTypeResetSession:
                    ResetCounters(resultPath);
                    break;
                // An unknown action reports BadParameters, and Init still signals the native
                // process afterwards.
                default:
                    ReportStatus(ErrorCodes.BadParameters, resultPath);
                    break;
            }

            return true;
        }

        private static void InitYarls()
        {
            try
            {
                // If applying the overrides or reading the version values throws, the error is
                // logged and the license startup below is skipped.
                YL_Defines.UseOverrides();

                LoggerService.Current.LogInfo($"build version = {YarlsConstants.JPEGMINI_BUILD(1)}");
                LoggerService.Current.LogInfo($"core jpeg version = {PhotoManager.CoreJpegVersion}");
                LoggerService.Current.LogInfo($"core heic version = {PhotoManager.CoreHeicVersion}");
                LoggerService.Current.LogInfo($"build date = {YarlsConstants.JPEGMINI_YARLS_BUILD_DATE}");

            }
            catch (Exception e)
            {
                LoggerService.Current.LogError($"Load libraries error {e}");
                return;
            }

            YL_Defines.StartupLog();
            // Reactivate and then VerifyLicense set up the activation state that ProcessAction and
            // the action handlers read.
            YL_ActivationManager.Current.Reactivate();

            YL_ActivationManager.Current.VerifyLicense();

        }

        private static void SetLogPath()
        {
            string logFileName = ProductInfo.ProductName + ".log";

            // The log file ends up at ApplicationData\JPEGmini_logs\<ProductName>.log.
            var logFolder = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "JPEGmini_logs");

            // The mutex is held around SetPath so that tool processes starting at the same time do
            // not set the log path concurrently.
            Lock(_syncLogObject);

            LoggerService.SetPath(System.IO.Path.Combine(logFolder, logFileName));

            _syncLogObject.ReleaseMutex();

        }

        public static void Lock(Mutex syncObject)
        {
            // A null mutex means no locking is done.
            if (syncObject == null) return;
            try
            {
                syncObject.WaitOne();
            }
            catch (AbandonedMutexException)
            {
                // An AbandonedMutexException means an earlier owner exited without releasing the
                // mutex, but the waiting thread owns it at this point. The code therefore releases
                // it and then acquires it again through a normal wait.
                syncObject.ReleaseMutex();
                syncObject.WaitOne();
            }
        }
        
        private static void Process(string path, string resultPath)
        {
            LoggerService.Current.LogDebug("calling process");
            
            // A tool that is not activated reports Unlicensed and never touches the file.
            if(!YL_ActivationManager.Current.IsActivated)
            {
                ReportStatus(ErrorCodes.Unlicensed, resultPath);
                return;
            }

            var waiter = new AutoResetEvent(false);
            var photoManager = new PhotoManager();
            // The size is taken before processing starts and is used for the statistics. It is 0
            // when the file does not exist.
            ulong originalFileSize = GetFileSize(path);
            // Runs when the photo manager reports completion. The main thread stays blocked on
            // waiter until this handler sets it.
            photoManager.ProcessingCompleted += result =>
            {
                ErrorCodes resultCode = ErrorCodes.NoError;

                if (!result.ProcessSucceed)
                {
                    // On failure, the first positive counter in the order below chooses the code,
                    // and if none is positive the code stays RecompressFailed. Example: 0 failed,
                    // 0 high-resolution and 1 locked gives FileLocked.
                    resultCode = ErrorCodes.RecompressFailed;
                    if (result.NumberOfFailedImages > 0)
                    {
                        resultCode = ErrorCodes.RecompressFailed;
                    }
                    else if (result.NumberOfHighResolutionImages > 0)
                    {
                        resultCode = ErrorCodes.ImageExeedsMegapixelLimit;
                    }
                    else if (result.NumberOfLockedImages > 0)
                    {
                        resultCode = ErrorCodes.FileLocked;
                    }
                    else if (result.NumberOfOptimizationFailedImages > 0)
                    {
                        resultCode = ErrorCodes.RecompressNegative;
                    }
                    else if (result.SkippedAlreadyProcessed > 0)
                    {
                        resultCode = ErrorCodes.ImageAlreadyProcessed;
                    }
                    else if (result.NumberOfUnsupportedImages > 0)
                    {
                        resultCode = ErrorCodes.UnsupportedImage;
                    }
                }

                // Statistics are updated before the report, so a full-info report reads the store
                // that UpdateStatistic just created.
                UpdateStatistic(result, originalFileSize);

                ReportStatus(resultCode, resultPath);
                waiter.Set();
            };

            photoManager.ProcessPluginSinglePhoto(path,_removeMetadata, resultPath);
            waiter.WaitOne();
        }

        private static void UpdateStatistic(ProcessResult result, ulong originalFileSize)
        {
            if (!result.ProcessSucceed)
            {
                LoggerService.Current.LogInfo("process failed");
                return;
            }

            // A new store replaces any earlier one. ReportStatus then reuses it without loading,
            // because the field is no longer null.
            _dataPersistant = new DataPersistant();
            _dataPersistant.UpdateStatisticAsync(originalFileSize, result);
        }

        private static ulong GetFileSize(string path)
        {
            ulong size = 0ul;

            // A missing path yields 0 instead of an exception from FileInfo.
            if (!System.IO.File.Exists(path))
                return size;
            System.IO.FileInfo info = new System.IO.FileInfo(path);
            size = (ulong)info.Length;
            return size;
        }
        
        private static void CheckLicense(string resultPath)
        {
            LoggerService.Current.LogDebug("calling checklicense");

            ErrorCodes res = ErrorCodes.NoError;
            
            // Expired is tested before activated. An expired license gives YarlsLicenseExpired, an
            // active one gives NoError, and anything else gives Unlicensed.
            if (YL_ActivationManager.Current.IsActivatedButExpired)
            {
                res = ErrorCodes.YarlsLicenseExpired;
            }

            else if (YL_ActivationManager.Current.IsActivated)
            {
                res = ErrorCodes.NoError;
            }
            else
            {
                res = ErrorCodes.Unlicensed;
            }
            ReportStatus(res, resultPath);
        }

        private static void Activate(string code, string resultPath)
        {
            LoggerService.Current.LogDebug("calling activate");

            // An already activated tool reports NoError without looking at the supplied code.
            if (YL_ActivationManager.Current.IsActivated)
            {
                ReportStatus(ErrorCodes.NoError, resultPath);
                LoggerService.Current.LogInfo("plugin activated");

                return;
            }

            var waiter = new AutoResetEvent(false);

            // The callback's licensing result goes through ConvertToErrorCodes. For example,
            // YL_BAD_LICENSE becomes YarlsInvalidLicense.
            YL_ActivationManager.Current.ProcessActivation(code, result =>
            {
                LoggerService.Current.LogInfo("Activation code from callback: " + YL_Defines.StringWithYLResultCode(result));
                ReportStatus(result.ConvertToErrorCodes(), resultPath);
                waiter.Set();
            });

            waiter.WaitOne();
        }

        private static string GetValue(string[] args, string argument)
        {
            var index = IndexOf(args, argument);
            // Returns the element after the first match, or null if the switch is absent or is the
            // last element. Example: for {-action, check, -result}, looking up -result finds index
            // 2, and since length 3 is less than 4 the result is null.
            if (index == -1 || args.Length < index + 2)
            {
                return null;
            }

            return args[index + 1];
        }

        private static int IndexOf(string[] args, string argument)
        {
            // The comparison is exact and case-sensitive, and the first match wins. The method
            // returns -1 when nothing matches.
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == argument)
                {
                    return i;
                }
            }

            return -1;
        }

        /// <summary>
        /// With update info, the result is appended as key:value; pairs. '\', ':' and ';' in the URL
        /// are escaped as \5C, \3A and \3B so they cannot split those fields. Without update info,
        /// the file holds only the numeric code.
        /// </summary>
        private static void ReportCheckUpdateStatus(ErrorCodes errorCode, string resultPath, YL_UpdateInfo updateInfo)
        {
            LoggerService.Current.LogDebug($"begin reporting status : [{errorCode}] to file [{resultPath}]");
            string resultString;
            if (updateInfo != null)
            {
                string valueSeparatorReplacement = @"\3A";
                string parameterSeparatorReplacement = @"\3B";

                // Backslash is escaped first, because escaping it after the other two would escape
                // the backslashes they introduce. Example: a;b:c becomes a\3Bb\3Ac.
                string encodedUpdateURL = updateInfo.UpdateUrl
                    .Replace("\\", @"\5C")
                    .Replace(":", valueSeparatorReplacement)
                    .Replace(";", parameterSeparatorReplacement);

                resultString = $"result:{(int)errorCode}" +
                               $";update-version:{updateInfo.UpdateVersion}" +
                               ";update-url:" + encodedUpdateURL +
                               ";";

                LoggerService.Current.LogInfo("result string: "+ resultString);
                // This branch appends to the result file whatever -full-info says. The branch
                // below recreates the file instead.
                File.AppendAllText(resultPath, resultString);

            }
            else
            {
            // File.Create truncates an existing file, so the file holds only the code afterwards.
            using (var result = File.Create(resultPath))
            using (var sw = new StreamWriter(result))
            {
                sw.Write((int)errorCode);
            }
            }
            LoggerService.Current.LogDebug($"reported status : [{errorCode}] to file [{resultPath}]");

        }
        
        private static void ReportStatus(ErrorCodes errorCode, string resultPath)
        {
            LoggerService.Current.LogDebug($"begin reporting status : [{errorCode}] to file [{resultPath}]");
            try
            {
                 

                if (_isFullInfo)
                {
                    // Stored statistics are loaded only when no store exists yet. A store already
                    // created by UpdateStatistic or ResetCounters is reused as it stands.
                    if (_dataPersistant == null)
                    {
                        _dataPersistant = new DataPersistant();
                        _dataPersistant.LoadDataLocked();
                    }
                    // Example with NoError: the text starts result:0;total-output: followed by the
                    // stored value. Each of the nine keys is followed by its value and a
                    // semicolon.
                    string resultString = $"result:{(int)errorCode};" +
                                  $"total-output:{_dataPersistant.GetData(DataPersistant.Keys.TotalOutput)};" +
                                  $"total-input:{_dataPersistant.GetData(DataPersistant.Keys.TotalInput)};" +
                                  $"total-count:{_dataPersistant.GetData(DataPersistant.Keys.TotalCount)};" +
                                  $"session-output:{ _dataPersistant.GetData(DataPersistant.Keys.SessionOutput)};" +
                                  $"session-input:{_dataPersistant.GetData(DataPersistant.Keys.SessionInput)};" +
                                  $"session-count:{_dataPersistant.GetData(DataPersistant.Keys.SessionCount)};" +
                                  $"last-operation-input:{_dataPersistant.GetData(DataPersistant.Keys.LastInput)};" +
                                  $"last-operation-output:{_dataPersistant.GetData(DataPersistant.Keys.LastOutput)};";

                                LoggerService.Current.LogInfo("result string: " + resultString);

                                // Full-info results are appended after any text already in the
                                // file.
                                System.IO.File.AppendAllText(resultPath, resultString);
                }
                else
                {
                    // Without -full-info, the file is recreated and holds only the decimal value
                    // of the code.
                    using (var result = File.Create(resultPath))
                    using (var sw = new StreamWriter(result))
                    {
                        sw.Write((int)errorCode);
                    }
                }

            }
            catch (System.Exception ex)
            {
                // Write failures are logged and swallowed, so the calling action and the later
                // native-process signal still run.
                LoggerService.Current.LogError($"ReportStatus  failed {ex}");
            }
            finally
            {
                LoggerService.Current.LogDebug($"reported status : [{errorCode}] to file [{resultPath}]");
            }
        }

        private static void CheckUpdate(string resultPath)
        {
            try
            {
                var waiter = new AutoResetEvent(false);

                YL_ActivationManager.Current.ProcessCheckUpdate(result =>
                {
                    var updateInfo = result as YL_UpdateInfo;
                    // A null result writes YarlsInternalError as a bare code. A non-null result
                    // that is not a YL_UpdateInfo writes NoError as a bare code. A YL_UpdateInfo
                    // writes NoError together with its version and encoded URL.
                    ReportCheckUpdateStatus(result == null ? ErrorCodes.YarlsInternalError :  ErrorCodes.NoError, resultPath, updateInfo);
                    waiter.Set();
                });

                waiter.WaitOne();
            }
            catch (Exception ex)
            {
                // An exception thrown by the call itself, outside the callback, falls back to a
                // plain internal-error report.
                LoggerService.Current.LogFatal($"Check Update  failed {ex}");
                ReportStatus(ErrorCodes.YarlsInternalError, resultPath);
            }
        }

        private static void IgnoreNextUpdate(string resultPath)
        {
            try
            {
                var waiter = new AutoResetEvent(false);

                YL_ActivationManager.Current.ProcessIgnoreCurrentUpdate(result =>
                {
                    // The callback's boolean maps true to NoError and false to YarlsInternalError.
                    ReportStatus(result ? ErrorCodes.NoError : ErrorCodes.YarlsInternalError, resultPath);
                    waiter.Set();
                });

                waiter.WaitOne();
            }
            catch (Exception ex)
            {
                LoggerService.Current.LogFatal($"Ignore Next Update  failed {ex}");
                ReportStatus(ErrorCodes.YarlsInternalError, resultPath);
            }
        }

        private static void ReBind(string activationCode, string resultPath)
        {
            try
            {
                AutoResetEvent doneBind = new AutoResetEvent(false);
               
                bool isBindingComplited = false;
                // When no license is stored, the given code is installed before binding. When a
                // license is present, the code argument is not used.
                bool clearLicense = YL_LicensingSequence.Check_License() == YL_Defines.ResultCode.YL_NO_LICENSE;
                if (clearLicense)
                {
                    YL_LicensingSequence.Set_Activation_Code(activationCode);
                }

                YL_LicensingSequence.Bind(result =>
                {
                    LoggerService.Current.LogInfo($"Re Bind  result code {result}");
                    // If a bind fails after this method installed the code, the code is reset to
                    // null, which returns to the no-license state.
                    if (result != YL_Defines.ResultCode.YL_SUCCESS && clearLicense)
                    {
                        LoggerService.Current.LogInfo($"clearing license {result}");
                        YL_LicensingSequence.Set_Activation_Code(null);
                    }
                    LoggerService.Current.LogInfo($"Re Bind  call to log {result.ConvertToErrorCodes()}");
                    ReportStatus(result.ConvertToErrorCodes(), resultPath);
                    // The flag is set before the event, so the wait loop below exits on its next
                    // check.
                    isBindingComplited = true;
                    doneBind.Set();
                    LoggerService.Current.LogInfo($"Re Bind  result code {result}");
                });
                // Waits in short timed slices and re-checks the flag. The loop ends whether the
                // callback runs before the first wait, during Bind, or later.
                do
                {
                    doneBind.WaitOne(JALRIVIO.JPEGMini.Common.Utils.Converter.ConvertSecondsToMilliseconds(0.01));

                } while (!isBindingComplited);


            }
            catch (Exception ex)
            {
                LoggerService.Current.LogFatal($"Re Bind  failed {ex}");
                ReportStatus(ErrorCodes.YarlsInternalError, resultPath);
            }
        }

        private static void RefetchLicense(string resultPath)
        {
            try
            {
                // The result file is written from the callback. Exceptions thrown by the call
                // itself report YarlsInternalError instead.
                YL_LicensingSequence.Re_Fetch_LicenseNonAsync(result =>
                {
                    LoggerService.Current.LogInfo("refetch result: " + YL_Defines.StringWithYLResultCode(result));
                    ReportStatus(result.ConvertToErrorCodes(), resultPath);
                });

            }
            catch (Exception ex)
            {
                LoggerService.Current.LogFatal($"Refetch License failed {ex}");
                ReportStatus(ErrorCodes.YarlsInternalError, resultPath);
            }
        }

        private static void ResetCounters(string resultPath)
        {
            try
            {
                // Stored values are loaded first so that the totals and last-operation values
                // survive the save below.
                if (_dataPersistant == null)
                {
                    _dataPersistant = new DataPersistant();
                    _dataPersistant.LoadDataLocked();
                }
                // Only the three session counters are zeroed. The totals and last-operation values
                // are kept.
                _dataPersistant.SetData(DataPersistant.Keys.SessionOutput, 0ul);
                _dataPersistant.SetData(DataPersistant.Keys.SessionCount, 0ul);
                _dataPersistant.SetData(DataPersistant.Keys.SessionInput, 0ul);
                // The data is saved before reporting, so a full-info report shows the zeroed
                // session values.
                _dataPersistant.SaveData();

                ReportStatus(ErrorCodes.NoError, resultPath);
            }
            catch (Exception ex)
            {
                LoggerService.Current.LogFatal($"ResetCounters failed {ex}");
                ReportStatus(ErrorCodes.YarlsInternalError, resultPath);
            }
        }

    }
}
