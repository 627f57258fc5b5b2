/*
 * Starts the ExitCompanion program from beside the test assembly through the dotnet host and
 * checks its standard output. Given a process name, it must end that process and report it; given
 * no arguments, it must ask for a name.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace VisuPress.Tests.ExitCompanion
{
    public class ExitCompanionTests
    {
        private static string RunExitCompanion(params string[] args)
        {
            string program = Path.Combine(AppContext.BaseDirectory, "ExitCompanion.dll");
            // Redirecting output requires UseShellExecute false, and the output is read to the end
            // before WaitForExit so a full pipe cannot stall the child.
            ProcessStartInfo startInfo = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, UseShellExecute = false };
            startInfo.ArgumentList.Add(program);
            foreach (string arg in args) startInfo.ArgumentList.Add(arg);

            using (Process process = Process.Start(startInfo))
            {
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return output;
            }
        }

        [Fact]
        public void EndsEveryProcessOfTheGivenName()
        {
            // A copy of a harmless program under a short name no other process has.
            string name = "vpx" + Guid.NewGuid().ToString("N").Substring(0, 8);
            using var temp = new TempFolder();
            string copy = Path.Combine(temp.Path, name);
            // Copying /bin/sleep and setting owner execute rights ties this test to a Unix host.
            File.Copy("/bin/sleep", copy);
            File.SetUnixFileMode(copy, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);

            using (Process target = Process.Start(copy, "60"))
            {
                string output = RunExitCompanion(name);

                // The target was told to sleep 60 seconds, so its exit within 10 seconds shows
                // that ExitCompanion ended it.
                Assert.True(target.WaitForExit(10000));
                Assert.Contains("Process " + name + " closed successful.", output);
            }
        }

        [Fact]
        public void AsksForANameWhenNoneIsGiven()
        {
            Assert.Equal("Name of process to close needed.", RunExitCompanion().Trim());
        }
    }
}
