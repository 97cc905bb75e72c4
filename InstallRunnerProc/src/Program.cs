using System;
using System.Linq;
using System.Diagnostics;
using System.IO;

namespace InstallRunnerProc
{
    class Program
    {
        /*
         * Kills jpegmini if it is running, installs an MSI (an MSI that can apply patches and install),
         * waits for installation to complete and relaunches jpegmini
         ***/
        static void Main(string[] args)
        {
            string msiFilePath = args[0];
            // /qb gives a basic progress UI with no prompts; the quotes keep a path with spaces as
            // one argument to /i.
            string msiArgs = "/qb /i \"" + msiFilePath + "\"";

            KillJpegmini();

            ProcessStartInfo info = new ProcessStartInfo("msiexec.exe", msiArgs);

            Process runner = new Process()
            {
                StartInfo = info
            };

            runner.Start();
            // The relaunch waits for msiexec to exit so the new files are in place before the
            // application starts.
            runner.WaitForExit();
            RelaunchJpegmini(args[1]);
        }

        static void KillJpegmini()
        {
            try
            {
                // Every process named JPEGminiPro is killed; the first failure skips the rest.
                foreach( Process p in Process.GetProcessesByName("JPEGminiPro"))
                {
                    p.Kill();
                }
            }
            catch(Exception)
            {
                //nothing we can do about this... just plod on
            }
        }

        static void RelaunchJpegmini(string installDir)
        {
            ProcessStartInfo info = new ProcessStartInfo(Path.Combine(installDir, "JPEGminiPro.exe"))
            {
                WorkingDirectory = installDir
            };

            string path_env = Environment.GetEnvironmentVariable("PATH");
            // Substring match, so a longer path containing installDir counts as present. Only this
            // process's PATH changes, which the relaunched application inherits.
            if( !path_env.Contains(installDir))
            {
                Environment.SetEnvironmentVariable("PATH", path_env + ";" + installDir);
            }

            Process runner = new Process()
            {
                StartInfo = info
            };

            runner.Start();
            // This helper stays alive until the relaunched application exits.
            runner.WaitForExit();
        }
    }
}
