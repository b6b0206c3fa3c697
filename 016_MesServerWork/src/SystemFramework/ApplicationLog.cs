using System;

namespace SystemFramework
{
    /// <summary>
    /// Error log for caught exceptions; the logger is named after the place that caught it.
    /// </summary>
    public class ApplicationLog
    {
        public static void WriteLog(Exception ex, string where)
        {
            if (ex == null)
            {
                MyLog4Net.MyLogHelper.Error(where, where);
                return;
            }
            MyLog4Net.MyLogHelper.Error(where, ex.Message, ex);
        }
    }
}
