/*
 * Drives the tool's private Program methods by reflection, each test in its own temporary folder.
 * Run parses arguments with GetArguments, hands the parsed values to ProcessAction, and reads back
 * the answer file named by -result. Main is called directly only where the certification check
 * must stand in front. The environment variable and Program's statics are process-wide, which is
 * why the tests do not run in parallel.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using JALRIVIO.JpegMini.Common;
using JALRIVIO.JPEGmini.Common.Certification;
using JALRIVIO.JPEGmini.JPEGminiTool;
using JALRIVIO.JPEGmini.JPEGminiTool.Certification;
using JALRIVIO.JPEGmini.JPEGminiTool.Classes;
using JALRIVIO.JPEGMini.Common.YarlsLicense;
using JALRIVIO.JPEGMini.Common.YarlsLicense.Utils;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Runs in a temporary ApplicationData (Mono takes it from XDG_CONFIG_HOME) that holds the
/// product folder. Actions are reached behind the certification check as Init reaches them.
/// </summary>
public class ToolTests : IDisposable
{
    /// <summary>
    /// xUnit makes a new instance for each test, so every test gets its own random root.
    /// </summary>
    private readonly string _root = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
    private readonly string _appData;
    private readonly string _result;

    public ToolTests()
    {
        _appData = Path.Combine(_root, "Roaming");
        _result = Path.Combine(_root, "result.txt");
        // The product folder exists in advance, so tests can write the statistics file straight
        // away.
        Directory.CreateDirectory(Path.Combine(_appData, "JPEGminiTool"));
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", _appData);
        // Clears Program's private static _dataPersistant, so nothing an earlier test left there
        // is reused.
        typeof(Program).GetField("_dataPersistant", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
    }

    public void Dispose()
    {
        Directory.Delete(_root, true);
    }

    private static object Call(Type type, string method, params object[] args)
    {
        // Only non-public static methods are found. A missing name gives null here and then a
        // NullReferenceException.
        return type.GetMethod(method, BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, args);
    }

    private string Statistics => Path.Combine(_appData, "JPEGminiTool", "JPEGminiTool.dat");

    private string Run(params string[] args)
    {
        // Deletes the stale answer, so an action that writes nothing fails the read instead of
        // returning the previous test's answer.
        File.Delete(_result);
        var all = args.Concat(new[] { "-result", _result }).ToArray();
        // Reflection copies GetArguments' out values back into slots 1 and 2. ProcessAction takes
        // them in the order slot 2, the arguments, slot 1.
        var parsed = new object[] { all, null, null };
        Assert.True((bool)Call(typeof(Program), "GetArguments", parsed));
        Call(typeof(Program), "ProcessAction", parsed[2], all, parsed[1]);
        return File.ReadAllText(_result);
    }

    [Fact]
    public void Main_answers_only_behind_the_check_and_masks_the_code()
    {
        // The cast to object passes the array as Main's single argument instead of spreading it as
        // the params list. Through Main, check answers 3, where Run, which skips the check,
        // answers 1.
        Call(typeof(Program), "Main", (object)new[] { "-action", "check", "-result", _result });
        Assert.Equal("3", File.ReadAllText(_result));
        Call(typeof(Program), "Main", (object)new[] { "-result", _result });
        Assert.Equal("2", File.ReadAllText(_result));
        File.Delete(_result);
        // Without -result, no answer file is written at all.
        Call(typeof(Program), "Main", (object)new[] { "-action", "check" });
        Assert.False(File.Exists(_result));

        Call(typeof(Program), "Main", (object)new[] { "-action", "activate", "-code", "SECRET", "-result", _result });
        var log = File.ReadAllText(Path.Combine(_appData, "JPEGmini_logs", "JPEGminiTool.log"));
        // The logged command line shows the code as ***, so the code itself never reaches the log.
        Assert.Contains("-code ***", log);
        Assert.DoesNotContain("SECRET", log);
    }

    [Fact]
    public void Licence_actions_answer_the_stand_in_refusals()
    {
        Assert.Equal("1", Run("-action", "check"));
        Assert.Equal("2", Run("-action", "activate"));
        Assert.Equal(((int)ErrorCodes.YarlsInvalidLicense).ToString(), Run("-action", "activate", "-code", "AB CD"));
        Assert.Equal("2", Run("-action", "rebind"));
        Assert.Equal(((int)ErrorCodes.YarlsBindingFailed).ToString(), Run("-action", "rebind", "-code", "ABCD"));
        Assert.Equal("1", Run("-action", "refetch"));
        Assert.Equal("2", Run("-action", "unknown"));
    }

    [Fact]
    public void Process_needs_a_path_and_a_licence()
    {
        Assert.Equal("2", Run("-action", "process"));
        // The deleted answer file's path serves as -path. The answer 1 matches the unlicensed
        // check.
        Assert.Equal("1", Run("-action", "process", "-path", _result, "-remove-metadata", "YES"));
    }

    [Fact]
    public void Updates_fail_without_update_info_and_escape_the_url()
    {
        Assert.Equal("3016", Run("-action", "check-for-updates"));
        Assert.Equal("3016", Run("-action", "ignore-update"));

        File.Delete(_result);
        var update = new YL_UpdateInfo { UpdateVersion = "2.1", UpdateUrl = "https://example.test/a;b" };
        Call(typeof(Program), "ReportCheckUpdateStatus", ErrorCodes.NoError, _result, update);
        // Each field is key:value followed by ';'. Inside a value, ':' and ';' become a backslash
        // with two hex digits, so "a;b" becomes a\3Bb.
        Assert.Equal(@"result:0;update-version:2.1;update-url:https\3A//example.test/a\3Bb;", File.ReadAllText(_result));
    }

    [Fact]
    public void Reset_session_zeroes_and_saves_the_session_counters()
    {
        // Only the session counters are zeroed. TotalInput stays 900, and the action answers 0.
        File.WriteAllText(Statistics, "TotalInput=900\nSessionInput=500\nSessionOutput=400\nSessionCount=3\n");
        Assert.Equal("0", Run("-action", "reset-session"));
        var saved = File.ReadAllLines(Statistics);
        Assert.Contains("TotalInput=900", saved);
        Assert.Contains("SessionInput=0", saved);
        Assert.Contains("SessionOutput=0", saved);
        Assert.Contains("SessionCount=0", saved);
    }

    [Fact]
    public void Full_info_carries_the_stored_figures()
    {
        // After result:1, each stored key appears as a named field in this fixed order.
        File.WriteAllText(Statistics, "TotalOutput=1\nTotalInput=2\nTotalCount=3\nSessionOutput=4\nSessionInput=5\nSessionCount=6\nLastInput=7\nLastOutput=8\n");
        Assert.Equal("result:1;total-output:1;total-input:2;total-count:3;session-output:4;session-input:5;session-count:6;last-operation-input:7;last-operation-output:8;",
            Run("-action", "check", "-full-info", "YES"));
    }

    [Fact]
    public void Finished_signal_wakes_a_waiting_process()
    {
        // The named event is created first and is manual-reset, so the signal stays set.
        // WaitOne(0) only tests it and never blocks.
        using (var waiting = new EventWaitHandle(false, EventResetMode.ManualReset, "JPEGMINI_TOOL_PROC_SYNC"))
        {
            Call(typeof(Program), "SignaleNativeProcFinished");
            Assert.True(waiting.WaitOne(0));
        }
    }

    [Fact]
    public void Statistics_add_one_photo_and_are_read_back()
    {
        File.WriteAllText(Statistics, "TotalInput=1000000\nTotalOutput=800000\nTotalCount=4\nSessionInput=0\nSessionOutput=0\nSessionCount=0\n");
        // Input 500000 less 120000 saved gives output 380000. Totals become
        // 1000000+500000=1500000, 800000+380000=1180000 and count 4+1=5. The session counters
        // start from 0, and Last holds this photo alone.
        var result = new ProcessResult { ProcessSucceed = true, TotalSpaceSavedInCurrentOparation = 120000 };
        new DataPersistant().UpdateStatisticAsync(500000, result);

        var read = new DataPersistant();
        read.LoadDataLocked();
        Assert.Equal(1500000ul, read.GetData(DataPersistant.Keys.TotalInput));
        Assert.Equal(1180000ul, read.GetData(DataPersistant.Keys.TotalOutput));
        Assert.Equal(5ul, read.GetData(DataPersistant.Keys.TotalCount));
        Assert.Equal(500000ul, read.GetData(DataPersistant.Keys.SessionInput));
        Assert.Equal(380000ul, read.GetData(DataPersistant.Keys.SessionOutput));
        Assert.Equal(1ul, read.GetData(DataPersistant.Keys.SessionCount));
        Assert.Equal(500000ul, read.GetData(DataPersistant.Keys.LastInput));
        Assert.Equal(380000ul, read.GetData(DataPersistant.Keys.LastOutput));
    }

    [Fact]
    public void A_bad_statistics_line_loses_only_that_line()
    {
        // The unknown key is skipped and TotalCount=x cannot be parsed, so TotalCount reads 0
        // while the lines around it load.
        File.WriteAllText(Statistics, "TotalInput=5\nBogus=7\nTotalCount=x\nSessionCount=2\n");
        var read = new DataPersistant();
        read.LoadDataLocked();
        Assert.Equal(5ul, read.GetData(DataPersistant.Keys.TotalInput));
        Assert.Equal(0ul, read.GetData(DataPersistant.Keys.TotalCount));
        Assert.Equal(2ul, read.GetData(DataPersistant.Keys.SessionCount));
    }

    [Fact]
    public void Without_statistics_totals_are_imported_from_this_tools_older_settings()
    {
        var settings = Path.Combine(_root, "Local", "JALRIVIO_Ltd");
        // Both version folders of this tool's exe are added: 3000000000+2000000000=5000000000,
        // beyond uint, read back as ulong. The 1000 in the JPEGminiToolCmd folder is not counted.
        WriteUserConfig(Path.Combine(settings, "JPEGminiTool.exe_Url_a", "1.0"), 3000000000);
        WriteUserConfig(Path.Combine(settings, "JPEGminiTool.exe_Url_a", "2.0"), 2000000000);
        WriteUserConfig(Path.Combine(settings, "JPEGminiToolCmd.exe_Url_b", "1.0"), 1000);

        var read = new DataPersistant();
        read.LoadDataLocked();
        Assert.Equal(5000000000ul, read.GetData(DataPersistant.Keys.TotalInput));
    }

    /// <summary>
    /// A uint holds up to 4294967295, so each single file's figure fits even though the sum does
    /// not.
    /// </summary>
    private static void WriteUserConfig(string folder, uint totalInput)
    {
        Directory.CreateDirectory(folder);
        File.WriteAllText(Path.Combine(folder, "user.config"),
            $"<configuration><userSettings><s><setting name=\"TotalInput\"><value>{totalInput}</value></setting></s></userSettings></configuration>");
    }

    [Fact]
    public void Licence_codes_map_to_error_codes()
    {
        Assert.Equal(ErrorCodes.Unlicensed, YL_Defines.ResultCode.YL_NO_LICENSE.ConvertToErrorCodes());
        Assert.Equal(ErrorCodes.YarlsInvalidLicense, YL_Defines.ResultCode.YL_BAD_LICENSE.ConvertToErrorCodes());
        Assert.Equal(ErrorCodes.YarlsInvalidLicense, YL_Defines.ResultCode.YL_SIGNATURE_FAILURE.ConvertToErrorCodes());
        Assert.Equal(ErrorCodes.NoError, YL_Defines.ResultCode.YL_SUCCESS.ConvertToErrorCodes());
        // An undefined result such as 999 falls through to YarlsInternalError.
        Assert.Equal(ErrorCodes.YarlsInternalError, ((YL_Defines.ResultCode)999).ConvertToErrorCodes());
    }

    [Fact]
    public void Host_must_be_adobe_lightroom_or_photoshop()
    {
        var check = typeof(ParentCertificationCheck);
        // An Adobe CN is required. Lightroom in another field does not pass.
        Assert.False((bool)Call(check, "IsAdobe", "CN=Someone Else, O=Lightroom"));
        Assert.True((bool)Call(check, "IsAdobe", "CN=Adobe Inc., O=Adobe Inc."));
        Assert.False((bool)Call(check, "IsPhotoshop", "CN=Adobe Inc."));

        // A match also sets the static product id, so each assert on it must follow its own call.
        // For an OU naming both products, IsLightroom leaves the Lightroom id.
        Assert.True((bool)Call(check, "IsPhotoshop", "CN=Adobe Inc., OU=Photoshop"));
        Assert.Equal("JM_PHOTOSHOP_PLUGIN", YarlsConstants.JPEGMINI_YARLS_PRODUCT_ID);
        Assert.True((bool)Call(check, "IsLightroom", "CN=Adobe Inc., OU=Lightroom Photoshop"));
        Assert.Equal("JM_LIGHTROOM_PLUGIN", YarlsConstants.JPEGMINI_YARLS_PRODUCT_ID);
    }

    /// <summary>
    /// A check with a fixed outcome, used to drive the validator.
    /// </summary>
    private class Check : ICertificationCheck
    {
        private readonly bool _passes;
        public Check(bool passes) { _passes = passes; }
        public bool Validate() => _passes;
    }

    [Fact]
    public void Validation_fails_when_one_check_fails()
    {
        // A new instance keeps the shared Current validator's checks untouched.
        var validator = new CertificationValidator();
        validator.AddChecks(new[] { new Check(true), new Check(true) });
        Assert.True(validator.Validate());
        // The added checks run after the two passing ones, and the failing one ends validation
        // with false.
        validator.AddChecks(new[] { new Check(false), new Check(true) });
        Assert.False(validator.Validate());
    }
}
