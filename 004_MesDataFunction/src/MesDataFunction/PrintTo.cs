/*
 * Sends label strings to a printer, either over a raw TCP socket or, in demo mode, to a local
 * file. It also publishes label print requests over MQTT. Both paths report the outcome as a bool
 * instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace MesDataFunction
{
    public class PrintTo
    {
        public static bool Print(bool isSinglePrint, string url, string[] strArray)
        {
            // Demo mode writes all labels, joined with spaces, to a file in the working directory
            // named by the current time to the second. A second call within the same second
            // overwrites that file.
            if (PP.IsDemoMesServer == 1)
            {
                List<string> printList = new List<string>();
                foreach (string strLb in strArray)
                {
                    string singleStrLb = strLb;
                    if (isSinglePrint)
                    {
                        // With isSinglePrint, every "^XB" substring is removed from each label
                        // before it is written or sent.
                        singleStrLb = strLb.Replace(@"^XB", "");
                    }
                    printList.Add(singleStrLb);
                }
                File.WriteAllText($"PrintContent_{DateTime.Now.ToString("yyyy_MM_dd_HH_mm_ss")}.print", string.Join(" ", printList));
                return true;
            }
            else
            {
                bool returnState = false;
                try
                {
                    using (TcpClient client = new TcpClient())
                    {
                        // url must be "host:port": for "printer:9100" the host is "printer" and
                        // the port is 9100. A missing or non-numeric port throws, and the method
                        // returns false.
                        client.Connect(url.Split(':')[0], Convert.ToInt32(url.Split(':')[1]));
                        foreach (string strLb in strArray)
                        {
                            string singleStrLb = strLb;
                            if (isSinglePrint)
                            {
                                singleStrLb = strLb.Replace(@"^XB", "");
                            }
                            // Labels go out as ASCII bytes in array order, with no separator
                            // between them; characters outside ASCII become '?'.
                            client.Client.Send(Encoding.ASCII.GetBytes(singleStrLb));
                        }
                        client.Close();
                    }
                    returnState = true;
                }
                catch (Exception)
                {
                }
                return returnState;
            }
        }

        /// <summary>
        /// The topic is the second comma-separated item of MqttUrl. Publishing is fire-and-forget
        /// on the thread pool, so a publish failure never reaches the catch; true means the
        /// message was handed to the publish.
        /// </summary>
        public static bool PrintByMqtt(string OpName, string LeftTop, string RightTop, string LeftBottom, string BarCode)
        {
            bool returnState = false;
            try
            {
                // A missing MqttUrl setting, or one without a comma, throws here and makes the
                // method return false.
                string topic = ConfigurationManager.AppSettings["MqttUrl"].Split(',')[1];
                string PrintTempleName = ConfigurationManager.AppSettings["PrintTempleName"];
                string head = "OPPrint";
                // Example: OpName "OP1", template name "T" and BarCode "B9" give
                // "OPPrint~1~ZT411OP1~TOP1|BarCode^Code0^B9|TEXT^TEXT1^…". RightTop goes under
                // TEXT1, LeftTop under TEXT0 and LeftBottom under TEXT2.
                string sendMsg = $"{head}~1~ZT411{OpName}~{PrintTempleName}{OpName}|BarCode^Code0^{BarCode}|TEXT^TEXT1^{RightTop}|TEXT^TEXT0^{LeftTop}|TEXT^TEXT2^{LeftBottom}|TEXT^TEXT3^{BarCode}";
                Task.Run(() => MesServerFunctions.Mqtt.Publish(topic, sendMsg));
                returnState = true;
            }
            catch (Exception)
            {
                returnState = false;
            }
            return returnState;
        }




    }
}
