/*
 * Checks that Program.Start joined the pieces together. The demo line's configuration lands in the
 * static hashtables, a heartbeat for a station without a plug-in is echoed, and the HTTP API
 * answers on port 18080. Tag types load from an Excel sheet, and commands for stations without a
 * plug-in are dropped. The tests rely on the shared ServerFixture having started the program.
 */
using System.IO;
using System.Net.Http;
using System.Text;
using DeviceDriver_BasicData;
using MesDataFunction;
using MesServerWork;
using MisDataFunDll;
using NPOI.XSSF.UserModel;
using Xunit;

namespace MesServer.Tests
{
    /// <summary>
    /// The start joins the parts: the demo line loaded, PLC events handed on, the Web API open.
    /// </summary>
    [Collection("Server")]
    public class StartTests
    {
        [Fact]
        public void StartLoadsTheDemoLine()
        {
            // OP010 is marked as having a computer but has an empty plug-in name, which is the
            // station-without-plug-in case used below.
            Assert.Equal("1", MIS_BASE.hashtableOpName_IsHaveComputer["OP010"].ToString());
            Assert.Equal("", MisDataFun.hashtable_MesDll["OP010"].ToString());
            Assert.Equal("66", MIS_BASE.hashtable_TagType["FixAllow"]);
            Assert.Equal("OP010", MIS_BASE.hashtableTagID_OpName["10501"]);
            Assert.NotNull(PP.SpecialOpList);
        }

        [Fact]
        public void HeartbeatOfAStationWithoutPlugInIsEchoed()
        {
            PlcMemory.SetFromLine("10015", "0");
            PlcMemory.SetFromLine("10014", "0");
            // Heartbeat 10014 goes from 0 to 1 while 10015 starts at 0; the program is expected to
            // echo the 1 into 10015.
            PlcMemory.SetFromLine("10014", "1");

            Assert.True(ServerFixture.WaitFor(() => PlcMemory.Read("10015").ToString() == "1"));
        }

        [Fact]
        public void WebApiAnswers()
        {
            using (HttpClient client = new HttpClient())
            {
                // Empty MsgId makes the route answer Code 500, which is enough to show the API is
                // listening.
                string body = "{\"MsgId\":\"\",\"OpCode\":\"OP010\",\"ProductionCode\":\"X\"}";
                string answer = client.PostAsync("http://127.0.0.1:18080/OnlineCheckDataCount", new StringContent(body, Encoding.UTF8, "application/json")).Result.Content.ReadAsStringAsync().Result;

                Assert.Contains("\"Code\":\"500\"", answer);
            }
        }

        [Fact]
        public void TagTypesLoadFromAnExcelSheet()
        {
            string path = Path.Combine(Path.GetTempPath(), "tagtypes-" + System.Guid.NewGuid().ToString("N") + ".xlsx");
            XSSFWorkbook book = new XSSFWorkbook();
            var sheet = book.CreateSheet("变量类型代码");
            // Header names match the columns the loader reads; the values "a", "b" and "c" let the
            // asserts tell the three change columns apart.
            string[] head = { "变量类型代码", "TagName", "TagTypeDataType", "TagTypeChange", "WebTagTypeChange", "MesTagTypeChange" };
            // The third row reuses the name FixAllow with code 67; the main map is expected to
            // keep 66, and the duplicate lands in hashtable_TagTypeTagName_Temp.
            string[][] rows = { new[] { "66", "FixAllow", "Boolean", "a", "b", "c" }, new[] { "9", "EngineTypeID", "Int16", "", "", "" }, new[] { "67", "FixAllow", "Boolean", "", "", "" } };
            var first = sheet.CreateRow(0);
            for (int c = 0; c < head.Length; c++) first.CreateCell(c).SetCellValue(head[c]);
            for (int r = 0; r < rows.Length; r++)
            {
                var row = sheet.CreateRow(r + 1);
                for (int c = 0; c < head.Length; c++) row.CreateCell(c).SetCellValue(rows[r][c]);
            }
            using (FileStream file = File.Create(path)) book.Write(file);
            try
            {
                LoadTagTypeCodeID.Load(path);

                Assert.Equal("66", MIS_BASE.hashtable_TagType["FixAllow"]);
                Assert.Equal("EngineTypeID", MIS_BASE.hashtable_TagTypeTagName["9"]);
                Assert.Equal("Boolean", MIS_BASE.hashtable_TagTypeDataType["66"]);
                Assert.Equal("c", MIS_BASE.hashtable_MesTagTypeChange["FixAllow"]);
                Assert.Equal("FixAllow", MIS_BASE.HashtableList.hashtable_TagTypeTagName_Temp["67"]);
            }
            finally
            {
                // Runs in finally so the database's tag types are restored for later tests even
                // when an assertion fails.
                LoadTagTypeCodeID.Load(MisDataFun.dt_TagTypeDataType());
                File.Delete(path);
            }
        }

        [Fact]
        public void CommandForAStationWithoutPlugInIsDropped()
        {
            // The count of loaded plug-in assemblies must not change after commands to OP010,
            // which has an empty plug-in name, or to OP999.
            int loaded = MisDataFun.Hashtable_assembly.Count;

            MisDataFun.TransferInfToMES("WEB|FixAllow|OP010|1");
            MisDataFun.TransferInfToMES("WEB|FixAllow|OP999|1");

            Assert.Equal(loaded, MisDataFun.Hashtable_assembly.Count);
        }
    }
}
