/*
 * Turns each command-line argument into a name/value row, logs the rows and the encrypted argument
 * line through a class-scoped logger, then prints the log4net config name and the path of every
 * file appender.
 */
using System;
using System.Linq;
using log4net;
using log4net.Appender;
using Logger;

namespace Example
{
    /// <summary>
    /// Logs its arguments (name=value) through ClassBasedLogger and says where the lines went.
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            ClassBasedLogger log = ClassBasedLogger.GetInstance(typeof(Program));
            log.Info("Example started with " + args.Length + " argument(s)");

            string[,] eventData = new string[args.Length, 2];
            for (int i = 0; i < args.Length; i++)
            {
                // Splitting with a count of 2 keeps any later '=' in the value, so "a=b=c" gives
                // name "a" and value "b=c"; an argument with no '=' gets an empty value.
                string[] parts = args[i].Split(new[] { '=' }, 2);
                eventData[i, 0] = parts[0];
                eventData[i, 1] = parts.Length > 1 ? parts[1] : "";
            }
            log.LogTSAPIEventData("CommandLine", eventData);
            log.DebugEncrypted(string.Join(" ", args));

            Console.WriteLine("Log4Net config: " + log.GetLogFileName());
            foreach (FileAppender appender in LogManager.GetRepository().GetAppenders().OfType<FileAppender>())
                Console.WriteLine("Log written to: " + appender.File);
        }
    }
}
