/*
 * A singleton, created lazily under a lock, that forwards messages to the NLog logger named
 * "VPN_Base". Where the lines end up is set by NLog's configuration, which TestServer.CaptureLog
 * swaps for an in-memory target.
 */
using System;
using NLog;

namespace VPN_Base.Services
{
    public class LoggerService
    {
        static LoggerService _instance;
        static readonly object _padlock = new object();
        private static readonly Logger Logger = LogManager.GetLogger("VPN_Base");

        public static LoggerService Instance
        {
            get
            {
                lock (_padlock)
                {
                    // The check and creation happen inside the lock, so concurrent first calls
                    // share one instance.
                    if (_instance == null)
                    {
                        _instance = new LoggerService();
                    }

                    return _instance;
                }
            }
        }

        public void Info(string message)
        {
            Logger.Info(message);
        }

        /// <summary>
        /// Logs the exception as an error, or as fatal when it ends the program.
        /// </summary>
        public void Error(Exception exception, string message = null, bool fatal = false)
        {
            // Without a message the exception's own Message is logged, e.g. Error(ex) logs
            // ex.Message at Error level.
            Logger.Log(fatal ? LogLevel.Fatal : LogLevel.Error, exception, message ?? exception.Message);
        }
    }
}
