/*
 * Checks that a new run of the logger purges old day folders under the log folder beside the test
 * binaries. Four dated folders are planted, then a separate AppDomain sets the limit to three days
 * and logs once.
 */
using System;
using System.IO;
using PowerPointConverter4Quamefen;
using PowerPointConverter4Quamefen.Properties;
using Xunit;

namespace Tests
{
    public class LoggerTests
    {
        [Fact]
        public void DayFoldersBeyondTheDaysKeptArePurged()
        {
            var log = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "log");
            foreach (var day in new[] {"20000101", "20000102", "20000103", "20000104"})
                Directory.CreateDirectory(Path.Combine(log, day));

            // A domain of its own starts a new logger, as a new run of the program does.
            var domain = AppDomain.CreateDomain("run", null, AppDomain.CurrentDomain.SetupInformation);
            try
            {
                // Both callbacks run inside the new domain, so the limit is set on that domain's
                // settings before its logger is first used.
                domain.DoCallBack(() => Settings.Default.MaxDaysForKeepingLogs = 3);
                domain.DoCallBack(() => SimpleLogger.Instance.Log("started"));
            }
            finally
            {
                AppDomain.Unload(domain);
            }

            Assert.True(Directory.Exists(Path.Combine(log, DateTime.Now.ToString("yyyyMMdd"))));
            // Three days kept means today's folder plus 20000104 and 20000103, so the two oldest
            // folders must be gone.
            Assert.True(Directory.Exists(Path.Combine(log, "20000104")) && Directory.Exists(Path.Combine(log, "20000103")));
            Assert.False(Directory.Exists(Path.Combine(log, "20000102")) || Directory.Exists(Path.Combine(log, "20000101")));
        }
    }
}
