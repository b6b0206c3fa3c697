/*
 * Posts JSON to the server's HTTP routes on port 18080. It checks both the JSON answer and what
 * the program wrote to the database, PLC tag memory, the printer file, the share folder or the
 * MQTT broker. Post blocks on .Result and parses the body as a JObject, so every route is expected
 * to answer with JSON carrying Code and either Message or Data. Result builds a check-result body
 * for one station and product, and TwoItems supplies two check items. Each test takes a fresh code
 * from NewCode, so queries filtered on it see only its own rows.
 */
using System;
using System.Data;
using System.IO;
using System.Net.Http;
using System.Text;
using DataLinkMesWork1;
using MesServerWork;
using MisDataSaveDate;
using Newtonsoft.Json.Linq;
using Xunit;

namespace MesServer.Tests
{
    /// <summary>
    /// 017's Web API over HTTP on the started program (WebApiUrl): the test devices' routes
    /// (IpcController) and the WebSend routes. Demo stations OP040, OP540, OP550 (db/45_webapi.sql).
    /// </summary>
    [Collection("Server")]
    public class WebApiTests
    {
        /// <summary>
        /// One HttpClient shared by every test in the class.
        /// </summary>
        static readonly HttpClient http = new HttpClient();

        static JObject Post(string route, string json)
        {
            var content = new StringContent(json, Encoding.UTF8, "application/json");
            return JObject.Parse(http.PostAsync("http://127.0.0.1:18080/" + route, content).Result.Content.ReadAsStringAsync().Result);
        }

        static DataTable Query(string sql)
        {
            DataAccess.ExecuteDataTable(sql, out DataTable dt);
            return dt;
        }

        /// <summary>
        /// "W" plus 12 hex digits of a new GUID: 13 characters in all.
        /// </summary>
        static string NewCode() { return "W" + Guid.NewGuid().ToString("N").Substring(0, 12); }

        static string Result(string op, string code, int mark, string items)
        {
            // MsgId is "M-" plus the code, which tests compare with the answer's MsgId; mark is a
            // bare JSON number, and items are spliced into CheckData as given.
            return "{\"MsgId\":\"M-" + code + "\",\"OpCode\":\"" + op + "\",\"ProductionCode\":\"" + code + "\",\"ScanTime\":\"2024-05-01 08:00:00\","
                + "\"CheckPerson\":\"E01\",\"QualityMark\":" + mark + ",\"CheckData\":[" + items + "]}";
        }

        /// <summary>
        /// Both items lie inside their min/max range and are marked 1; each is stored as one
        /// measurement row, and the first test expects R1's 0.52 to sort first and U1's unit V
        /// second.
        /// </summary>
        const string TwoItems = "{\"CheckCode\":\"R1\",\"CheckName\":\"内阻\",\"StandardValue\":\"0.5\",\"MinValue\":\"0.4\",\"MaxValue\":\"0.6\",\"CheckValue\":\"0.52\",\"QualityMark\":1,\"Unit\":\"mΩ\"},"
            + "{\"CheckCode\":\"U1\",\"CheckName\":\"电压\",\"StandardValue\":\"3.6\",\"MinValue\":\"3.5\",\"MaxValue\":\"3.7\",\"CheckValue\":\"3.61\",\"QualityMark\":1,\"Unit\":\"V\"}";

        [Fact]
        public void ResultWithTwoItemsIsStoredUnderItsIndexAndOP040PassesWithTheHandshake()
        {
            string code = NewCode();
            // Sets OP040's type-done tag (44) and clears its read-over flag, so the handshake
            // results asserted below come from this request.
            MIS_BASE.Write_TagTypeID(44, "OP040", 1);
            MIS_BASE.Write_MesReadOver("OP040", false);

            JObject res = Post("OnlineCheckData", Result("OP040", code, 1, TwoItems));

            Assert.Equal("200", (string)res["Code"]);
            Assert.Equal("M-" + code, (string)res["MsgId"]);
            // One index row per product, carrying the operator E01; its Id_tagCF keys the two item
            // rows queried next.
            DataTable index = Query("SELECT [Id_tagCF], [操作者工号], [合格标志] FROM [测量数据合格索引] WHERE [EngineID] = '" + code + "'");
            Assert.Single(index.Rows);
            Assert.Equal("E01", index.Rows[0]["操作者工号"]);
            DataTable items = Query("SELECT [TagID], [TagValue], [测量单位] FROM [测量数据合格] WHERE [Id_tagCF] = " + index.Rows[0]["Id_tagCF"] + " AND [EngineID] = '" + code + "' ORDER BY [TagID]");
            Assert.Equal(2, items.Rows.Count);
            Assert.Equal("0.52", items.Rows[0]["TagValue"]);
            Assert.Equal("V", items.Rows[1]["测量单位"]);
            Assert.Single(Query("SELECT [过站类型] FROM [测量数据发动机在线状态_电芯] WHERE [发动机号] = '" + code + "' AND [工位号] = 'OP040'").Rows);
            // The handshake expects the read-over flag to be set and tag type 303 at OP040 to read
            // "1".
            MIS_BASE.Read_MesReadOver("OP040", out bool readOver);
            Assert.True(readOver);
            Assert.Equal("1", MIS_BASE.Read_TagValueByTagTypeID(303, "OP040"));
            // the request and its response are logged
            Assert.Contains("\"Code\":\"200\"", Query("SELECT [响应内容] FROM [接口_IOT接口交互日志] WHERE [请求内容] LIKE '%" + code + "%'").Rows[0][0].ToString());
        }

        [Fact]
        public void ArrayOfTwoProductsStoresBothAndChecksTheFirstAtOtherStations()
        {
            string first = NewCode(), second = NewCode();
            MIS_BASE.Write_TagTypeID(44, "OP550", 1);

            // For an array body, the answer's MsgId is the second element's, so the last element's
            // MsgId is echoed.
            JObject res = Post("OnlineCheckData", "[" + Result("OP550", first, 1, TwoItems) + "," + Result("OP550", second, 0, TwoItems) + "]");

            Assert.Equal("200", (string)res["Code"]);
            Assert.Equal("M-" + second, (string)res["MsgId"]);
            // Four rows: two items for each of the two products.
            Assert.Equal(4, Query("SELECT [TagID] FROM [测量数据合格] WHERE [EngineID] IN ('" + first + "', '" + second + "')").Rows.Count);
            // Only the first product gets a test-station status row at OP550, with result 1.
            DataTable status = Query("SELECT [发动机号], [result] FROM [测量数据工位_测试工位状态] WHERE [工位号] = 'OP550' AND [发动机号] IN ('" + first + "', '" + second + "')");
            Assert.Single(status.Rows);
            Assert.Equal(first, status.Rows[0]["发动机号"]);
            Assert.Equal(1, Convert.ToInt32(status.Rows[0]["result"]));
        }

        [Fact]
        public void CountsAfterAnOkAndAnNgResult()
        {
            string code = NewCode();
            // This time OP550's type-done tag is 0; one OK and one NG post for the same code
            // should give counts of 1 and 1.
            MIS_BASE.Write_TagTypeID(44, "OP550", 0);
            Post("OnlineCheckData", Result("OP550", code, 1, TwoItems));
            Post("OnlineCheckData", Result("OP550", code, 0, TwoItems));

            JObject res = Post("OnlineCheckDataCount", "{\"MsgId\":\"C1\",\"OpCode\":\"OP550\",\"ProductionCode\":\"" + code + "\"}");

            Assert.Equal("200", (string)res["Code"]);
            Assert.Equal(1, (int)res["Data"]["CheckCountOk"]);
            Assert.Equal(1, (int)res["Data"]["CheckCountNg"]);
        }

        [Fact]
        public void PrintTaskArrivesAtThePrinter()
        {
            string code = NewCode();

            JObject res = Post("ReceivePrintTask", "{\"printTemplete\":\"T01\",\"productCode\":\"" + code + "\",\"printDate\":\"2024-05-01\"}");

            Assert.Equal("200", (string)res["Code"]);
            // Polls the printer output file until it holds the line "MARK|T01|" plus the code, a
            // comma and the date.
            Assert.True(ServerFixture.WaitFor(() => File.ReadAllText("/tmp/mesrun/printer-received.txt").Contains("MARK|T01|" + code + ",2024-05-01")));
        }

        [Fact]
        public void EmptyMsgIdIsAnsweredWithCode500AndStoresNothing()
        {
            string code = NewCode();

            // Replacing the quoted MsgId with "" empties it while leaving the rest of the body
            // intact.
            JObject res = Post("OnlineCheckData", Result("OP550", code, 1, TwoItems).Replace("\"M-" + code + "\"", "\"\""));

            Assert.Equal("500", (string)res["Code"]);
            Assert.Equal("参数MsgId为空！", (string)res["Message"]);
            Assert.Empty(Query("SELECT [Id_tagCF] FROM [测量数据合格索引] WHERE [EngineID] = '" + code + "'").Rows);
        }
        // WebSend routes (MOM calls through the MOM stand-in, interfaces from db/40_mom.sql)

        static DataTable MomCall(string api, string op, string sfc)
        {
            // Return codes logged for MOM calls, filtered by interface, station and product; the
            // tests read the first row, where "0" is what they expect after a successful call.
            return Query("SELECT [返回代码] FROM [MOM_接口_Moby] WHERE [接口名称] = '" + api + "' AND [工位号] = '" + op + "' AND [发动机号] = '" + sfc + "'");
        }

        [Fact]
        public void OP540ResultGoesToTheMomAndAFailedCheckOutIsRedone()
        {
            string code = NewCode();
            Post("OnlineCheckData", Result("OP540", code, 1, TwoItems));
            // Two data-collection rows, one for each item in TwoItems.
            Assert.Equal(2, Query("SELECT [name] FROM [MOM_数据收集组_实时表] WHERE [工件编号] = '" + code + "'").Rows.Count);
            Assert.NotEqual("0", MomCall("dataCollectForSfcEx", "OP540", code).Rows[0][0]);   // not checked in
            // Starting the product at OP550 is what lets the retry below succeed where the first
            // call did not.
            CallWebService.Call_sfcStart("OP550", code, out string c, out string m);

            JObject res = Post("ApiFailRetry", "{\"MsgId\":\"R1\",\"OpCode\":\"OP540\",\"ProductionCode\":\"" + code + "\",\"ApiName\":\"dataCollectForSfcEx\"}");

            Assert.Equal("200", (string)res["Code"]);
            Assert.Equal("0", MomCall("dataCollectForSfcEx", "OP540", code).Rows[0][0]);
        }

        [Fact]
        public void FirstArticleIsUploadedToTheMom()
        {
            // The first article has no product code, so its MOM call is looked up with an empty
            // product code.
            JObject res = Post("FirstProductUpLoad", "{\"MsgId\":\"F1\",\"OpCode\":\"OP550\",\"CheckData\":[{\"CheckCode\":\"H1\",\"CheckValue\":\"1.2\"}]}");

            Assert.Equal("200", (string)res["Code"]);
            Assert.Equal("0", MomCall("dataCollectForResourceInspectTask", "OP550", "").Rows[0][0]);
        }

        [Fact]
        public void ImageIsStoredInTheShareFolder()
        {
            string name = NewCode() + ".png";
            JObject res = Post("UploadImageToShare", "{\"MsgId\":\"I1\",\"FileName\":\"" + name + "\",\"ImageData\":\"" + Convert.ToBase64String(new byte[] { 137, 80, 78, 71 }) + "\"}");

            Assert.Equal("200", (string)res["Code"]);
            // The answer's Data is the path of the written file, under /tmp/mesrun/share/ with the
            // requested name, and the file holds the same four bytes that were sent.
            Assert.Equal(new byte[] { 137, 80, 78, 71 }, File.ReadAllBytes((string)res["Data"]));
            Assert.Equal("/tmp/mesrun/share/" + name, (string)res["Data"]);
        }

        [Fact]
        public void SfcStatusAndOperationComeFromTheMom()
        {
            string code = NewCode();
            CallWebService.Call_sfcStart("OP550", code, out string c, out string m);

            JObject res = Post("GetSfcStatusAndOperation", "{\"MsgId\":\"S1\",\"ProductionCode\":\"" + code + "\"}");

            Assert.Equal("200", (string)res["Code"]);
            // Data comes back as a JSON string, so it is parsed a second time; after the start at
            // OP550, StatusBO is expected to be "403" and OpCode "OP550".
            JObject data = JObject.Parse((string)res["Data"]);
            Assert.Equal("403", (string)data["StatusBO"]);
            Assert.Equal("OP550", (string)data["OpCode"]);
        }

        [Fact]
        public void DeviceAlarmReachesTheTerminalAndIsStored()
        {
            // Subscribes to every subtopic ("/#") before posting, so the alarm published during
            // the request is not missed.
            using (var terminal = new Terminal(MIS_BASE.MqttTargetTopic + "/#"))
            {
                JObject res = Post("TriggerDeviceAlarm", "{\"MsgId\":\"A1\",\"TagID\":\"97001\",\"TagValue\":\"1\"}");

                Assert.Equal("200", (string)res["Code"]);
                // Matched by an ordinal prefix; on failure the assert message lists every message
                // received.
                Assert.True(terminal.Received(msg => msg.StartsWith("MES|PlcAlarm|OP040|97001&1&测试设备故障&设备报警&", StringComparison.Ordinal)), string.Join(" / ", terminal.Messages));
                Assert.NotEmpty(Query("SELECT [ID] FROM [报警工位记录表] WHERE [TagId] = 97001 AND [状态] = 1").Rows);
            }
        }

        [Fact]
        public void ClientTagIsTheProductsCustomerLabel()
        {
            string code = NewCode();
            CallWebService.Call_sfcStart("OP550", code, out string c, out string m);

            JObject res = Post("GetClientTagValue", "{\"MsgId\":\"G1\",\"OpCode\":\"OP550\",\"ProductionCode\":\"" + code + "\",\"EngineTypeID\":1}");

            Assert.Equal("200", (string)res["Code"]);
            // After the start at OP550, the label is expected to be "C9-" plus the code.
            Assert.Equal("C9-" + code, (string)res["Data"]);
        }

        [Theory]
        [InlineData("ApiFailRetry", "{\"OpCode\":\"OP540\",\"ProductionCode\":\"X1\"}", "参数ApiName为空！")]
        [InlineData("FirstProductUpLoad", "{\"OpCode\":\"OP550\"}", "参数CheckData为空！")]
        [InlineData("UploadImageToShare", "{\"FileName\":\"a.png\"}", "参数ImageData为空！")]
        [InlineData("GetSfcStatusAndOperation", "{\"MsgId\":\"S2\"}", "参数ProductionCode为空！")]
        [InlineData("TriggerDeviceAlarm", "{\"TagID\":\"97001\"}", "参数TagValue为空！")]
        [InlineData("GetClientTagValue", "{\"OpCode\":\"OP550\",\"ProductionCode\":\"X1\"}", "参数EngineTypeID为空！")]
        public void MissingFieldIsAnsweredWithCode500(string route, string body, string message)
        {
            // Each body leaves out one field; some also lack MsgId, yet the expected message names
            // the other field, so these routes report that field rather than MsgId.
            JObject res = Post(route, body);

            Assert.Equal("500", (string)res["Code"]);
            Assert.Equal(message, (string)res["Message"]);
        }
    }
}
