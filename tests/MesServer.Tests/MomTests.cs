/*
 * Calls each CallWebService wrapper for the MOM interfaces and checks the returned code, the
 * message, and the code logged in MOM_接口_Moby. Ids come from NewId, so SFCs, inventories and cells
 * differ from run to run. Wherever a call needs an SFC the MOM knows, check-in through CheckIn
 * comes first. OP019 shows the switched-off path, where the calls tested answer 0 and nothing is
 * logged. One test rewrites the sfcComplete address in the shared interface table and restores it
 * in finally.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using DataLinkMesWork1;
using MisDataFunDll;
using MisDataSaveDate;
using Xunit;

namespace MesServer.Tests
{
    /// <summary>
    /// The MOM calls (004 CallWebService → ND_Api) against the MOM stand-in, configured by
    /// db/40_mom.sql: every interface on for every station, all off at OP019. The stand-in keeps its
    /// SFCs across runs, so every test uses new ids.
    /// </summary>
    [Collection("Server")]
    public class MomTests
    {
        /// <summary>
        /// Prefix plus 12 hex digits of a GUID, so NewId("CI") gives 14 characters.
        /// </summary>
        static string NewId(string prefix) => prefix + Guid.NewGuid().ToString("N").Substring(0, 12);

        /// <summary>
        /// Reads the arguments as name, value, dataType triples, so Quality("直径", "80.01",
        /// "number") makes one row. A count that is not a multiple of three runs past the array and
        /// throws.
        /// </summary>
        static DataTable Quality(params string[] nameValueType)
        {
            var dt = new DataTable();
            dt.Columns.Add("name");
            dt.Columns.Add("value");
            dt.Columns.Add("dataType");
            for (int i = 0; i < nameValueType.Length; i += 3)
                dt.Rows.Add(nameValueType[i], nameValueType[i + 1], nameValueType[i + 2]);
            return dt;
        }

        static string CheckIn(string op, string sfc)
        {
            // Check-in must answer "0". The SFC is returned so a call can check in and use it in
            // one expression.
            CallWebService.Call_miFindCustomAndSfcData(op, sfc, out string code, out string message);
            Assert.True(code == "0", message);
            return sfc;
        }

        static string LastCode(string api, string op, string sfc)
        {
            DataAccess.ExecuteDataTable("SELECT [返回代码] FROM [MOM_接口_Moby] WHERE [接口名称] = '" + api + "' AND [工位号] = '" + op + "' AND [发动机号] = '" + sfc + "'", out DataTable dt);
            // Returns null when no row was logged, which is how the OP019 test shows no MOM call
            // was made.
            return dt.Rows.Count == 0 ? null : dt.Rows[0][0].ToString();
        }

        [Fact]
        public void ReleasedSfcChecksInWithSfcStart()
        {
            // The MOM releases a new SFC, prefixed MOM, which sfcStart then accepts.
            CallWebService.Call_miReleaseSfcWithActivity("OP011", out string sfc, out string code, out string message);
            Assert.True(code == "0", message);
            Assert.StartsWith("MOM", sfc);

            CallWebService.Call_sfcStart("OP011", sfc, out code, out message);
            Assert.True(code == "0", message);
            Assert.Equal("0", LastCode("sfcStart", "OP011", sfc));
        }

        [Fact]
        public void CheckInStateHoldsUntilCheckOut()
        {
            string sfc = CheckIn("OP011", NewId("CI"));
            // Status "0" marks the SFC as checked in at OP011.
            MisDataFun.GetApiStatus_EngineID("miFindCustomAndSfcData", "OP011", sfc, out string status, out _);
            Assert.Equal("0", status);

            CallWebService.Call_sfcComplete("OP011", sfc, 1, out string code, out string message);
            Assert.True(code == "0", message);
            MisDataFun.GetApiStatus_EngineID("miFindCustomAndSfcData", "OP011", sfc, out status, out _);
            // sfcComplete checks the SFC out, so its status changes.
            Assert.NotEqual("0", status);
            // Checked out at OP011, the MOM refuses a second check-in there.
            CallWebService.Call_miFindCustomAndSfcData("OP011", sfc, out code, out _);
            Assert.Equal("2", code);
        }

        [Fact]
        public void CheckOutWithDataIsOkOrQualityNg()
        {
            string ok = CheckIn("OP011", NewId("DC"));
            // All values fit their types, so the check-out with data succeeds.
            CallWebService.Call_dataCollectForSfcEx("OP011", ok, Quality("直径", "80.01", "number", "外观", "OK", "text"), 1, out string code, out string message);
            Assert.True(code == "0", message);

            string ng = CheckIn("OP011", NewId("DC"));
            // A text value in a number field fails with code 13921, and the message names the
            // item.
            CallWebService.Call_dataCollectForSfcEx("OP011", ng, Quality("直径", "NG", "number"), 2, out code, out message);
            Assert.Equal("13921", code);
            Assert.Contains("直径", message);
        }

        [Fact]
        public void ModuleTestCheckOutCompletes()
        {
            string sfc = CheckIn("OP011", NewId("MT"));
            // dataType is upper case here; both spellings appear in these tests.
            CallWebService.Call_dataCollectForMoudleTest("OP011", sfc, Quality("电压", "3.21", "NUMBER"), 1, out string code, out string message);
            Assert.True(code == "0", message);
            MisDataFun.GetApiStatus_EngineID("dataCollectForMoudleTest", "OP011", sfc, out string status, out _);
            Assert.Equal("0", status);
        }

        [Fact]
        public void MomRefusalReachesTheCaller()
        {
            string sfc = NewId("RF");
            // Completing an SFC that was never checked in is refused with code 4, the message
            // names the SFC, and the same code is logged.
            CallWebService.Call_sfcComplete("OP011", sfc, 1, out string code, out string message);
            Assert.Equal("4", code);
            Assert.Contains(sfc, message);
            Assert.Equal("4", LastCode("sfcComplete", "OP011", sfc));
        }

        [Fact]
        public void CallThatGetsNoAnswerIsNotSuccess()
        {
            string sfc = NewId("NA");
            // nothing listens on the discard port
            string address = "UPDATE [MOM_基础数据_接口列表] SET [访问地址] = 'http://127.0.0.1:{0}/mom/sfcComplete' WHERE [接口名称] = 'sfcComplete'";
            // The address is changed in the interface table, so it affects every sfcComplete call
            // until it is restored.
            DataAccess.ExecuteSQL(string.Format(address, 9));
            try
            {
                CallWebService.Call_sfcComplete("OP011", sfc, 1, out string code, out string message);
                // Without an answer the code is not "0", and whatever code comes back is also the
                // one logged.
                Assert.NotEqual("0", code);
                Assert.Equal(code, LastCode("sfcComplete", "OP011", sfc));
            }
            finally
            {
                // Runs even when an assertion throws, putting port 18090 back for the tests that
                // follow.
                DataAccess.ExecuteSQL(string.Format(address, 18090));
            }
        }

        [Fact]
        public void AssembledMaterialIsRefusedToAnotherSfc()
        {
            string sfc = CheckIn("OP011", NewId("AS")), inventory = NewId("INV");
            // Assembling the inventory into the checked-in SFC binds it there.
            CallWebService.Call_miAssmebleAndCollectDataForSfc("OP011", sfc, "", inventory, out string code, out string message);
            Assert.True(code == "0", message);

            CallWebService.Call_miCheckBOMInventory("OP011", sfc, inventory, "C1", out code, out message);
            Assert.True(code == "0", message);
            // The same inventory is refused for a different SFC with code 5.
            CallWebService.Call_miCheckBOMInventory("OP011", NewId("AS"), inventory, "C1", out code, out message);
            Assert.Equal("5", code);
        }

        [Fact]
        public void InventoryAttributesCheckFreeAndTakenCells()
        {
            string cell = NewId("CELL");
            // A cell not yet assembled anywhere checks as free.
            CallWebService.Call_miCheckInventoryAttributes("OP011", cell, out string code, out string message);
            Assert.True(code == "0", message);

            CallWebService.Call_miAssmebleAndCollectDataForSfc("OP011", CheckIn("OP011", NewId("AS")), "EXT-" + cell, cell, out code, out message);
            Assert.True(code == "0", message);
            // Once the cell has been assembled into an SFC, the same check refuses it with code 5.
            CallWebService.Call_miCheckInventoryAttributes("OP011", cell, out code, out message);
            Assert.Equal("5", code);
        }

        [Fact]
        public void CellKValueCheckOneAndBatch()
        {
            string c1 = NewId("K"), c2 = NewId("K");
            // A single K value checks as good and returns "1" in one.
            CallWebService.Call_cellCustomOneDCCheck("OP011", c1, Quality("K", "0.012", ""), out string code, out string message, out string one);
            Assert.True(code == "0", message);
            Assert.Equal("1", one);

            // Two rows keyed by an EngineID column: a valid K for c1 and "x" for c2.
            DataTable batch = Quality("K", "0.012", "", "K", "x", "");
            batch.Columns.Add("EngineID");
            batch.Rows[0]["EngineID"] = c1;
            batch.Rows[1]["EngineID"] = c2;
            CallWebService.Call_cellCustomDCCheck("OP011", new[] { c1, c2 }, batch, out code, out message, out Dictionary<string, string> result);
            // The bad row fails the whole batch with 13921, and each cell's result is "0".
            Assert.Equal("13921", code);
            Assert.Equal(new[] { "0", "0" }, result.Values.ToArray());

            // Asking only for c1 passes with the same table, even though it still holds c2's bad
            // row, and c1's result is "1".
            CallWebService.Call_cellCustomDCCheck("OP011", new[] { c1 }, batch, out code, out message, out result);
            Assert.True(code == "0", message);
            Assert.Equal("1", result[c1]);
        }

        [Fact]
        public void LabelContentsComeFromTheMom()
        {
            string sfc = CheckIn("OP011", NewId("LB"));
            CallWebService.Call_getAllLabelContents("OP011", sfc, out string code, out string message, out LabelContent label);
            Assert.True(code == "0", message);
            Assert.Equal(sfc, label.Sfc);
            // TEXT1 to TEXT3 hold the SFC, the station and PACK-DEMO, in that order.
            Assert.Equal(new[] { sfc, "OP011", "PACK-DEMO" }, label.LabelFields.Where(f => f.Field == "TEXT1" || f.Field == "TEXT2" || f.Field == "TEXT3").Select(f => f.Value).ToArray());
        }

        [Fact]
        public void FirstArticleUploadOkAndNgThrows()
        {
            var dt = new DataTable();
            foreach (string c in new[] { "产品代码", "检测项目代码", "测量值", "dataType" }) dt.Columns.Add(c);
            dt.Rows.Add("1", "H1", "12.5", "NUMBER");
            // First-article data is sent by station only, with no SFC.
            CallWebService.Call_dataCollectForResourceInspect("OP012", dt, out string code, out string message);
            Assert.True(code == "0", message);

            dt.Rows[0]["测量值"] = "NG";
            // An NG value throws, but code already holds 13921 after the throw, and the exception
            // names item H1.
            var ex = Assert.Throws<Exception>(() => CallWebService.Call_dataCollectForResourceInspect("OP012", dt, out code, out message));
            Assert.Equal("13921", code);
            Assert.Contains("H1", ex.Message);
        }

        [Fact]
        public void SfcStatusIsMappedToStatusAndStation()
        {
            string sfc = CheckIn("OP012", NewId("ST"));
            CallWebService.Call_miCheckSFCStatusEx("OP012", sfc, out string code, out string message);
            Assert.True(code == "0", message);

            // The lookup needs only the SFC; status, operation, product status and station come
            // back as separate outputs.
            CallWebService.Call_getSfcStatusAndOperation(sfc, out string statusBO, out string operation, out string productStatus, out string opStation, out code, out message);
            Assert.True(code == "0", message);
            Assert.Equal(new[] { "403", "OP012", "活动", "OP012" }, new[] { statusBO, operation, productStatus, opStation });
        }

        [Fact]
        public void SwitchedOffStationWorksOfflineWithoutCallingTheMom()
        {
            // At the switched-off OP019 the released SFC is prefixed P rather than MOM.
            CallWebService.Call_miReleaseSfcWithActivity("OP019", out string sfc, out string code, out string message);
            Assert.True(code == "0", message);
            Assert.StartsWith("P", sfc);

            CallWebService.Call_miFindCustomAndSfcData("OP019", sfc, out code, out _);
            Assert.Equal("0", code);
            // Even an NG value is answered with code 0 here.
            CallWebService.Call_dataCollectForSfcEx("OP019", sfc, Quality("直径", "NG", "NUMBER"), 2, out code, out _);
            Assert.Equal("0", code);
            CallWebService.Call_dataCollectForMoudleTest("OP019", sfc, Quality("电压", "3.21", "NUMBER"), 1, out code, out _);
            Assert.Equal("0", code);
            CallWebService.Call_getAllLabelContents("OP019", sfc, out code, out _, out LabelContent label);
            // The label still comes back, with "1P4S" as its first field.
            Assert.Equal("1P4S", label.LabelFields[0].Value);
            // None of these calls left a logged return code.
            Assert.Null(LastCode("miFindCustomAndSfcData", "OP019", sfc));
            Assert.Null(LastCode("dataCollectForSfcEx", "OP019", sfc));
            Assert.Null(LastCode("dataCollectForMoudleTest", "OP019", sfc));
        }
    }
}
