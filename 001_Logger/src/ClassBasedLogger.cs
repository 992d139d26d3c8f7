/*
 * Hands out one log4net-backed logger per Type and forwards plain messages to it at each level.
 * GetInstance caches instances in a shared dictionary under a lock, so the private constructor
 * runs once per Type, and each such run reloads and watches the log4net configuration file named
 * in app settings. Event logging flattens a two-column name/value array into one debug entry.
 * Values keyed UUI, and DebugEncrypted messages, go through GetEncrypted, which encrypts them in
 * bracketed chunks.
 */
using System;
using System.Collections.Generic;
using log4net;
using log4net.Config;
using System.IO;
using System.Configuration;

namespace Logger
{
    public class ClassBasedLogger
    {
        /// <summary>
        /// If the Log4NetConfigFile setting is absent, the indexer yields null, ToString throws,
        /// and the catch keeps the "Log4Net.config" default.
        /// </summary>
        private ClassBasedLogger(Type objType)
        {
            log = LogManager.GetLogger(objType);
            string log4netConfig = "Log4Net.config";
            try
            {
                log4netConfig = ConfigurationSettings.AppSettings["Log4NetConfigFile"].ToString();
            }
            catch (Exception)
            {
            }
            XmlConfigurator.ConfigureAndWatch(new FileInfo(log4netConfig));
        }
        /// <summary>
        /// Shared by all callers of GetInstance and also used as its lock object; entries are never
        /// removed.
        /// </summary>
        private static Dictionary<Type, ClassBasedLogger> loggers = new Dictionary<Type, ClassBasedLogger>();
        private log4net.ILog log;

        public static ClassBasedLogger GetInstance(Type objType)
        {
            lock (loggers)
            {
                // The check and Add both happen inside the lock, so two threads asking for the
                // same Type get the same instance.
                if (!loggers.ContainsKey(objType))
                    loggers.Add(objType, new ClassBasedLogger(objType));
                return loggers[objType];
            }
        }

        /// <summary>
        /// Returns the configured file name, but when the setting is missing it returns the caught
        /// exception's message rather than the default.
        /// </summary>
        public string GetLogFileName()
        {
            string log4netConfig = "Log4Net.config";
            try
            {
                log4netConfig = ConfigurationSettings.AppSettings["Log4NetConfigFile"].ToString();
            }
            catch (Exception ex)
            {
                return ex.Message;
            }

            return log4netConfig;
        }
        public void Debug(string message)
        {
            log.Debug(message);
        }
        public void Info(string message)
        {
            log.Info(message);
        }
        public void Warn(string message)
        {
            log.Warn(message);
        }
        public void Error(string message)
        {
            log.Error(message);
        }
        public void Error(string message, Exception ex)
        {
            log.Error(message, ex);
        }
        public void Fatal(string message)
        {
            log.Fatal(message);
        }

        /// <summary>
        /// eventData is read as rows of [name, value], and Length / 2 gives the row count; for
        /// example, a 3x2 array has Length 6, so rows 0 to 2 are read.
        /// </summary>
        public void LogTSAPIEventData(string eventName, Array eventData)
        {
            log.Debug("Event Received:" + eventName);
            if (eventData == null)
            {
                log.Debug("Event Received: No event data");
                return;
            }
            string data = "Event Data For " + eventName + Environment.NewLine + "------------------------Start---------------------" + Environment.NewLine;
            try
            {
                for (int i = 0; i < eventData.Length / 2; i++)
                {
                    // A row that throws is skipped, and the loop goes on with the next row.
                    try
                    {
                        if ((eventData.GetValue(i, 0).ToString().ToUpper() == "UUI"))
                        {
                            data = data + eventName + ": ENC UUI :" + GetEncrypted(eventData.GetValue(i, 1).ToString()) + Environment.NewLine;
                            continue;
                        }
                        data = data + eventName + ":" + eventData.GetValue(i, 0).ToString() + ":"
                         + eventData.GetValue(i, 1).ToString() + Environment.NewLine;
                    }
                    catch (Exception) { }
                }
                data = data + "------------------------End-----------------------" + Environment.NewLine;
            }
            catch (Exception) { }
            finally
            {
                // This runs even if the loop fails, logging what was built so far without the End
                // line.
                log.Debug(data);
            }
        }

        public void DebugEncrypted(string message)
        {
            log.Debug(GetEncrypted(message));
        }

        public string GetEncrypted(string message)
        {
            try{
                const int CHUNK_SIZE=25;
                if (!string.IsNullOrWhiteSpace(message))
                {
                    string encString = "";
                    // A 60-character message gives chunks of 25, 25 and 10, producing
                    // "[a]-[b]-[c]-" with a trailing dash.
                    for (int i = 0; i < message.Length; i += CHUNK_SIZE)
                    {
                        int sizeOfChunkToProcess = message.Length - i > CHUNK_SIZE ? CHUNK_SIZE : message.Length - i;

                        encString = encString + "[" + ConfigurationProvider.StringEncryptor.Encrypt(message.Substring(i, sizeOfChunkToProcess)) + "]-";
                    }
                    return encString;
                }
            }catch(Exception ex){
                // A failure in encryption is logged and gives nothing, never the plain message.
                log.Error("Encryption failed", ex);
                return string.Empty;
            }
            // Blank input returns the message unchanged.
            return message;

        }
    }

}
