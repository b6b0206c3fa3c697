/*
 * Checks that the program's logging setup writes info and error lines, plus the exception text, to
 * logs/MesServerWork.log in the base directory.
 */
using System;
using System.IO;
using MesServerWork;
using MyLog4Net;
using Xunit;

namespace MesServer.Tests
{
    public class LoggingTests
    {
        [Fact]
        public void InfoAndErrorReachTheLogFileOfTheProgramsConfig()
        {
            Program.ConfigureLogging();
            // The GUID mark keeps lines left in the same file by earlier runs from matching.
            string mark = Guid.NewGuid().ToString("N");
            MyLogHelper.Info("LoggingTests", "info " + mark);
            MyLogHelper.Error("LoggingTests", "error " + mark, new InvalidOperationException("boom " + mark));

            string text = File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "logs", "MesServerWork.log"));
            Assert.Contains("INFO  LoggingTests - info " + mark, text);
            Assert.Contains("ERROR LoggingTests - error " + mark, text);
            Assert.Contains("boom " + mark, text);
        }
    }
}
