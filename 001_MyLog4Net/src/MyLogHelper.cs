/*
 * Static helpers that fetch a log4net logger named after the module and write an info or error
 * message through it, skipping the write when that level is disabled.
 */
namespace MyLog4Net
{
    using log4net;
    using System;

    public class MyLogHelper
    {
        public static void Info(string module, string message)
        {
            ILog log = LogManager.GetLogger(module);
            if (log.IsInfoEnabled)
            {
                log.Info(message);
            }
        }

        public static void Error(string module, string message, Exception ex)
        {
            ILog log = LogManager.GetLogger(module);
            if (log.IsErrorEnabled)
            {
                // The exception is passed with the message so the appenders can render it as well.
                log.Error(message, ex);
            }
        }

        public static void Error(string module, string message)
        {
            ILog log = LogManager.GetLogger(module);
            if (log.IsErrorEnabled)
            {
                log.Error(message);
            }
        }
    }
}
