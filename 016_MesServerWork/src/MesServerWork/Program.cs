namespace MesServerWork
{
    using log4net.Config;
    using MyLog4Net;
    using System;

    /// <summary>
    /// The start of the MES station server.
    /// </summary>
    public static class Program
    {
        [STAThread]
        public static void Main(string[] args)
        {
            ConfigureLogging();
            MyLogHelper.Info("Program", "MesServerWork started");
        }

        /// <summary>
        /// log4net from the log4net section of the program's App.config.
        /// </summary>
        public static void ConfigureLogging()
        {
            XmlConfigurator.Configure();
        }
    }
}
