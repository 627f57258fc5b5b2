/*
 * Tests the process-wide Logger through WithLogger. WithLogger points the output at a given
 * folder, sets a Warning threshold and subscribes to NewLogMessage. Afterwards it restores the
 * earlier path, file name and level and unsubscribes, even when an assertion fails. The collection
 * turns off parallel runs, since every test changes the same singleton.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using VisuPress.Logging;
using Xunit;

namespace VisuPress.Tests.BaseComponents
{
    /// <summary>
    /// The logger is a process-wide singleton, so its tests run alone.
    /// </summary>
    [CollectionDefinition(nameof(LoggerTests), DisableParallelization = true)]
    public class LoggerCollection { }

    [Collection(nameof(LoggerTests))]
    public class LoggerTests
    {
        private static void WithLogger(string outputPath, Action<List<string>> act)
        {
            var logger = Logger.GetInstance();
            // The previous settings are captured before any change, so the finally block can put
            // them back for the tests that follow.
            var (path, file, level) = (logger.OutputPath, logger.DefaultOutputFilename, logger.UseLogLevel);
            var received = new List<string>();
            // The handler only collects each notified entry; the level argument is not used.
            NotifyNewLogMessage handler = (entry, entryLevel) => { received.Add(entry); return Task.CompletedTask; };
            try
            {
                logger.OutputPath = outputPath;
                logger.DefaultOutputFilename = "test.vplog";
                logger.UseLogLevel = LogLevel.Warning;
                logger.NewLogMessage += handler;
                act(received);
            }
            finally
            {
                logger.NewLogMessage -= handler;
                (logger.OutputPath, logger.DefaultOutputFilename, logger.UseLogLevel) = (path, file, level);
            }
        }

        [Fact]
        public void Write_KeepsMessageAtLevelAndDropsOneBelow()
        {
            using var temp = new TempFolder();
            WithLogger(temp.Path, received =>
            {
                Logger.LogWarn("pressure sensor 3 disconnected");
                // Info ranks below the Warning threshold, so it reaches neither the file nor the
                // handler, and exactly one notification is expected.
                Logger.LogInfo("pressure sensor 3 connected");

                var text = File.ReadAllText(Path.Combine(temp.Path, "test.vplog"));
                Assert.Contains("[Warning] pressure sensor 3 disconnected", text);
                Assert.DoesNotContain("[Information]", text);
                Assert.Single(received);
            });
        }

        [Fact]
        public void Write_UnwritableOutputPath_StillNotifies()
        {
            using var temp = new TempFolder();
            // A plain file takes the place of the output folder, so no log file can be created
            // below it, yet the error must still reach subscribers.
            var blocker = Path.Combine(temp.Path, "not-a-folder");
            File.WriteAllText(blocker, "");
            WithLogger(blocker, received =>
            {
                Logger.LogError("database locked");

                Assert.Contains(received, e => e.EndsWith("[Error] database locked"));
            });
        }
    }
}
