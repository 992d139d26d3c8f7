/*
 * Exercises the logger against the log4net setup that the test run loads. Each test writes
 * messages tagged with a fresh GUID, then rereads the whole log file and checks level, logger name
 * and layout, and that encrypted parts never show plain text. All tests share one logger and one
 * file, so each check looks for its own GUID rather than for exact file content.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using log4net;
using log4net.Appender;
using Logger;
using Xunit;

namespace Tests
{
    public class ClassBasedLoggerTests
    {
        private static readonly ClassBasedLogger log = ClassBasedLogger.GetInstance(typeof(ClassBasedLoggerTests));
        /// <summary>
        /// One encrypted chunk is Base64 text in brackets followed by a dash.
        /// </summary>
        private const string Chunk = @"\[[A-Za-z0-9+/=]+\]-";

        /// <summary>
        /// Reads the single FileAppender's file, and Single throws if the repository has none or
        /// several. FileShare.ReadWrite lets the read open a file that the appender still holds
        /// open for writing.
        /// </summary>
        private static string LogText()
        {
            string path = LogManager.GetRepository().GetAppenders().OfType<FileAppender>().Single().File;
            using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (var reader = new StreamReader(stream))
                return reader.ReadToEnd();
        }

        [Fact]
        public void LevelCallsWriteToTheFileOfTheConfiguredLog4NetConfig()
        {
            string id = Guid.NewGuid().ToString("N");
            log.Debug("debug " + id);
            log.Info("info " + id);
            log.Warn("warn " + id);
            log.Error("error " + id);
            log.Error("failed " + id, new InvalidOperationException("boom " + id));
            log.Fatal("fatal " + id);

            string text = LogText();
            string name = typeof(ClassBasedLoggerTests).FullName;
            // The expected prefixes assume the level is padded to five characters, so INFO and
            // WARN are followed by two spaces.
            foreach (string line in new[] { "DEBUG " + name + " - debug ", "INFO  " + name + " - info ",
                "WARN  " + name + " - warn ", "ERROR " + name + " - error ", "ERROR " + name + " - failed ",
                "FATAL " + name + " - fatal " })
                Assert.Contains(line + id, text);
            Assert.Contains("System.InvalidOperationException: boom " + id, text);
        }

        [Fact]
        public void ThreadsAskingForANewTypeAtOnceGetOneLogger()
        {
            foreach (Type type in typeof(Assert).Assembly.GetExportedTypes().Take(5))
            {
                // The barrier releases all four tasks together so their first lookups of a type
                // truly race. LongRunning gives each task its own thread, which the barrier needs
                // because four participants must block at once.
                Barrier start = new Barrier(4);
                Task<ClassBasedLogger>[] got = Enumerable.Range(0, 4).Select(_ => Task.Factory.StartNew(() =>
                {
                    start.SignalAndWait();
                    return ClassBasedLogger.GetInstance(type);
                }, TaskCreationOptions.LongRunning)).ToArray();
                // Assert.Same compares references, so every task must have received the very same
                // instance.
                Assert.All(got, one => Assert.Same(got[0].Result, one.Result));
            }
        }

        [Fact]
        public void GetLogFileNameGivesTheLog4NetConfigFileSetting()
        {
            Assert.Equal("TestLog4Net.config", log.GetLogFileName());
        }

        [Fact]
        public void EventDataIsLoggedAsRowsWithTheUuiValueEncrypted()
        {
            string id = Guid.NewGuid().ToString("N");
            log.LogTSAPIEventData("Call" + id, new object[,] { { "Caller", "Asha" }, { "uui", "secret-" + id }, { "Queue", 7 } });

            string text = LogText();
            Assert.Contains("DEBUG " + typeof(ClassBasedLoggerTests).FullName + " - Event Received:Call" + id, text);
            // The value "secret-" plus 32 hex digits is 39 characters, which split into 25 and 14,
            // so the UUI row may hold one or two chunks and the pattern accepts both.
            Assert.Matches("Event Data For Call" + id + @"\r?\n-+Start-+\r?\n" +
                "Call" + id + @":Caller:Asha\r?\n" +
                "Call" + id + ": ENC UUI :" + Chunk + "(" + Chunk + @")?\r?\n" +
                "Call" + id + @":Queue:7\r?\n-+End-+", text);
            Assert.DoesNotContain("secret-" + id, text);
        }

        [Fact]
        public void NullEventDataLogsNoEventData()
        {
            string id = Guid.NewGuid().ToString("N");
            log.LogTSAPIEventData("Empty" + id, null);

            string text = LogText();
            // The dot does not cross a newline, so the no-data line must directly follow the event
            // line.
            Assert.Matches("Event Received:Empty" + id + @"\r?\n.*Event Received: No event data", text);
            Assert.DoesNotContain("Event Data For Empty" + id, text);
        }

        [Fact]
        public void EncryptionSplitsTheMessageIntoChunksOf25()
        {
            string message = "SIXTY-" + new string('x', 48) + "-CHARS";
            Assert.Equal(60, message.Length);

            string encrypted = log.GetEncrypted(message);
            // Sixty characters at 25 per chunk split into 25, 25 and 10, which gives exactly three
            // chunks.
            Assert.Matches("^(" + Chunk + "){3}$", encrypted);
            Assert.DoesNotContain("SIXTY", encrypted);

            string id = Guid.NewGuid().ToString("N");
            log.DebugEncrypted("debug-encrypted " + id);
            // "debug-encrypted " plus a 32-digit GUID is 48 characters, which makes two chunks.
            Assert.Matches(" - (" + Chunk + "){2}\r?\n", LogText());
            Assert.DoesNotContain("debug-encrypted " + id, LogText());
        }

        [Theory]
        [InlineData(null)]
        [InlineData("")]
        [InlineData("   ")]
        public void BlankInputIsNotEncrypted(string message)
        {
            Assert.Equal(message, log.GetEncrypted(message));
        }
    }
}
