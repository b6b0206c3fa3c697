using MesServerWork;

namespace MesServerFunctions
{
    /// <summary>
    /// Terminal messages "MES|command|station|value" for the parts and plug-ins. There is one
    /// path, MIS_BASE.asyncSendMessage; these names point at it.
    /// </summary>
    public class SendMessageFun
    {
        public static string AsyncSendMessage(string message)
        {
            return MIS_BASE.asyncSendMessage(message);
        }

        public static string SendInfomation(string command, string value, string opName)
        {
            return AsyncSendMessage("MES|" + command + "|" + opName + "|" + value);
        }

        /// <summary>
        /// One screen message per code character, with the value character at the same index, as
        /// MIS_BASE's Sendmessage sends them ("5123" with "1111": ShowMoby, ProcessList, MaterialList, PicShow).
        /// </summary>
        public static void SendMessage(string codes, string values, string opName)
        {
            MIS_BASE.Sendmessage(codes, values, opName);
        }

        /// <summary>
        /// The notice is stored for the station (Web_Notice_Insert); the terminal is told to show it.
        /// </summary>
        public static void AsyncSendMessage_Notice(string opName, string notice)
        {
            bizFacade.BaseDataSystemMES.Web_Notice_Insert(opName, notice);
            SendInfomation("Notice", "1", opName);
        }

        public static void AsyncSendMessage_Notice(string opName, string notice, string source)
        {
            AsyncSendMessage_Notice(opName, source + ":" + notice);
        }

        public static void AsyncSendMessage_Notice_Error(string opName, string notice, string title)
        {
            AsyncSendMessage_Notice(opName, "【" + title + "】" + notice);
        }

        /// <summary>
        /// Shows (1) or hides (0) the material scan box with the material, batch and message.
        /// </summary>
        public static void AsyncSendMessage_Materials_BarCode_Box(string opName, int show, string materialsCode, string batchCode, string msg)
        {
            SendInfomation("Materials_BarCode_Box", show + "&" + materialsCode + "&" + batchCode + "&" + msg, opName);
        }
    }

    /// <summary>
    /// The same message path under the name plug-ins 007–015 use, with their screen commands.
    /// </summary>
    public class SendMessage : SendMessageFun
    {
        public static void ShowMoby(string opName, int value = 1)
        {
            SendInfomation("ShowMoby", value.ToString(), opName);
        }

        /// <summary>
        /// The station's count and takt time from OpNameCount_New as "MES|ActuallyCount|station|count&amp;takt"; the
        /// plug-ins call it once a part is saved (tagValue is the MesRead value).
        /// </summary>
        public static void SendActuallyCount(string opName, int tagValue)
        {
            int actuallyCount, taktTime;
            bizFacade.BaseDataSystemMES.OpNameCount_New(opName, out actuallyCount, out taktTime);
            SendInfomation("ActuallyCount", actuallyCount + "&" + taktTime, opName);
        }

        public static void MaterialList(string opName)
        {
            SendInfomation("MaterialList", "1", opName);
        }

        public static void ShowMoby_FirstOpName(string opName)
        {
            SendInfomation("ShowMoby_FirstOpName", "1", opName);
        }

        public static void PicShow_FirstOpName(string opName)
        {
            SendInfomation("PicShow_FirstOpName", "1", opName);
        }

        public static void ProcessList_FirstOpName(string opName)
        {
            SendInfomation("ProcessList_FirstOpName", "1", opName);
        }

        public static void MaterialList_FirstOpName(string opName)
        {
            SendInfomation("MaterialList_FirstOpName", "1", opName);
        }

        /// <summary>
        /// A message for a terminal that is not a station's (e.g. the repair pad): it goes to that
        /// terminal's topic, MqttTargetTopic/terminal.
        /// </summary>
        public static void AsyncSendNotOpMessage(string terminal, string message)
        {
            MesWorkMqtt.Mqtt.Publish(MIS_BASE.MqttTargetTopic + "/" + terminal, message);
        }
    }

    /// <summary>
    /// MIS_BASE's message path under the name plug-in 002 uses.
    /// </summary>
    public class MIS_SendMessage : MIS_BASE
    {
    }
}
