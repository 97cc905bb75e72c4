/*
 * Runs the InstallRunnerProc helper under mono against a throwaway install folder that holds a
 * copy of the stub application, with the stubs folder first on PATH. It then checks the helper's
 * standard output.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

public class InstallRunnerProcTests
{
    [Fact]
    public void Installs_then_relaunches_the_application_in_its_folder()
    {
        // Four levels up from the test's output directory.
        var stubs = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../stubs"));
        var installDir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        Directory.CreateDirectory(installDir);
        File.Copy(Path.Combine(stubs, "JPEGminiPro.exe"), Path.Combine(installDir, "JPEGminiPro.exe"));

        var info = new ProcessStartInfo("mono", $"InstallRunnerProc.exe update.msi \"{installDir}\"")
        {
            UseShellExecute = false,
            RedirectStandardOutput = true,
            WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory
        };
        // The ':' is the Unix path separator, so executables in the stubs folder are found before
        // any others with the same name.
        info.EnvironmentVariables["PATH"] = stubs + ":" + Environment.GetEnvironmentVariable("PATH");
        var helper = Process.Start(info);
        // The output is read to its end before waiting, so a full pipe cannot stall the child.
        var output = helper.StandardOutput.ReadToEnd();
        helper.WaitForExit();
        // The folder is deleted before the asserts, so a failing assert still leaves nothing
        // behind.
        Directory.Delete(installDir, true);

        Assert.Contains("msiexec /qb /i update.msi", output);
        Assert.Contains("JPEGminiPro cwd=" + installDir, output);
        Assert.Matches(";" + installDir + "\\r?\\n", output);
    }
}
