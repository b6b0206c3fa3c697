namespace MesServerWork
{
    using DeviceDriver_BasicData;
    using log4net.Config;
    using MesDataFunction;
    using MisDataFunDll;
    using MyLog4Net;
    using System;
    using System.Collections.Generic;
    using System.Configuration;
    using System.Threading;
    using System.Windows.Forms;

    /// <summary>
    /// The start of the MES station server: it loads the line from the database, links the PLC,
    /// listens to the station terminals and opens the Web API.
    /// </summary>
    public static class Program
    {
        public static MesWorkPlc PlcLink;
        public static MisDataSaveDate.InitServer WebApi;

        [STAThread]
        public static void Main(string[] args)
        {
            Start();
            Application.Run();
        }

        /// <summary>
        /// log4net from the log4net section of the program's App.config.
        /// </summary>
        public static void ConfigureLogging()
        {
            XmlConfigurator.Configure();
        }

        /// <summary>
        /// Everything a running server needs, in the order the parts rely on.
        /// </summary>
        public static void Start()
        {
            ConfigureLogging();
            PP.ConnectionString_MES = DataLinkMesWork1.DataAccess.ConnectionString_MES;
            PP.PrintURL = ConfigurationManager.AppSettings["PrintURL"];
            PP.IsDemoMesServer = Convert.ToInt32(ConfigurationManager.AppSettings["IsDemoMesServer"]);
            // One setting "SpecialOp:<name>" per special operation, listing its stations.
            PP.SpecialOpList = new Dictionary<string, string[]>();
            foreach (string key in ConfigurationManager.AppSettings.AllKeys)
            {
                if (key.StartsWith("SpecialOp:"))
                {
                    PP.SpecialOpList[key.Substring("SpecialOp:".Length)] = ConfigurationManager.AppSettings[key].Split(',');
                }
            }

            // The tag types first: the PLC layer and the shared tables read them.
            LoadTagTypeCodeID.Load(MisDataFun.dt_TagTypeDataType());
            MisDataFun.GetMesServerCodeAndMesDll(out MisDataFun.hashtable_MesServerCode, out MisDataFun.hashtable_MesDll);
            DtWebApi.ReadWritePLC.Load();
            MIS_BASE.BasicDataTagValue = MisDataFun.dt_Signal();
            MIS_BASE.BasicDataTagValueUpDown = MIS_BASE.BasicDataTagValue;
            new MisDataFunction.Function().InitHashtableTagID();
            MisDataSaveDate.FuntionMesRead.GetAlarmInit();

            // The PLC link: each tag change goes to the station's plug-in, else to Function and MIS_BASE.
            PlcLink = new MesWorkPlc();
            MesWorkPlc.D_OPCTagData_TagDataOnChangeMIS = OnTagChange;
            PlcMemory.Listen(Convert.ToInt32(ConfigurationManager.AppSettings["PlcLinePort"]));

            // The station terminals: "type|from|station|value".
            MesWorkMqtt.Mqtt.Subscribe(ConfigurationManager.AppSettings["MqttCommandTopic"], (topic, message) => OnTerminalMessage(message));

            WebApi = new MisDataSaveDate.InitServer(ConfigurationManager.AppSettings["WebApiUrl"]);
            MyLogHelper.Info("Program", "MesServerWork started");
        }

        static bool HasPlugin(string opName)
        {
            return MisDataFun.hashtable_MesDll.ContainsKey(opName) && MisDataFun.hashtable_MesDll[opName].ToString() != "";
        }

        public static void OnTagChange(CustomeEvetnArgs e)
        {
            if (HasPlugin(e.OpName))
            {
                ThreadPool.QueueUserWorkItem(MisDataFun.TransferInfToMES, "PLC|PLC|" + e.OpName + "|" + Newtonsoft.Json.JsonConvert.SerializeObject(e));
            }
            else
            {
                ThreadPool.QueueUserWorkItem(MisDataFunction.Function.MIS_Funtion, e);
                // MIS_BASE's own handlers of the PLC events, by the tag type's name.
                switch (MIS_BASE.hashtable_TagTypeTagName[e.TagType.ToString()])
                {
                    case "MesReadOver": ThreadPool.QueueUserWorkItem(MIS_BASE.MesReadOver, e); break;
                    case "ConfirmOkGo": ThreadPool.QueueUserWorkItem(MIS_BASE.ConfirmOkGo, e); break;
                    case "FalseGo": ThreadPool.QueueUserWorkItem(MIS_BASE.FalseGO, e); break;
                    case "WorkStart": ThreadPool.QueueUserWorkItem(MIS_BASE.WorkStart, e); break;
                }
            }
        }

        public static void OnTerminalMessage(string message)
        {
            List<string> cmd = MisDataFun.GetCmdStringList(message);
            if (cmd.Count < 4)
            {
                return;
            }
            if (HasPlugin(cmd[2]))
            {
                MisDataFun.TransferInfToMES(message);
            }
            else if (cmd[0] == "BarCode" || cmd[0] == "WEB")
            {
                // MIS_BASE.WebSubmit takes "command|value"; a scan is its Barcode command.
                CustomeEvetnArgs e = new CustomeEvetnArgs { OpName = cmd[2], TagValue = (cmd[0] == "BarCode" ? "Barcode" : cmd[1]) + "|" + cmd[3] };
                MIS_BASE.WebSubmit(e);
            }
        }
    }
}
