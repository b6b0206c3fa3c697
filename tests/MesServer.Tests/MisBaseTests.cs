/*
 * Drives OP010 and OP080 the way the production line and station terminals would, by writing tags
 * into PlcMemory and publishing on MesClient/station. It then checks the PLC tags, database rows
 * and topic messages the running server produces. Cycle plays one full OP010 cycle and returns its
 * saved record, so a test can run several cycles in a row. The server reacts on its own threads,
 * so checks wait with ServerFixture.WaitFor. Tests in the Server collection run one after another
 * under xUnit, which matters because they share the same tags, broker and tables.
 */
using System;
using System.Data;
using System.Threading;
using DeviceDriver_BasicData;
using MesServerWork;
using MisDataFunDll;
using Xunit;

namespace MesServer.Tests
{
    /// <summary>
    /// Stations without a plug-in (OP010, and OP080 without a station computer): PLC tag changes
    /// go to Function.MIS_Funtion, terminal messages on MesClient/station to MIS_BASE.WebSubmit.
    /// </summary>
    [Collection("Server")]
    public class MisBaseTests
    {
        /// <summary>
        /// Reads a tag back as text, so checks compare strings such as "1".
        /// </summary>
        static string Plc(string tagID) => PlcMemory.Text(PlcMemory.Read(tagID));

        /// <summary>
        /// The success flag is dropped, so this helper also runs statements such as the INSERT in
        /// the handover test.
        /// </summary>
        static DataTable Sql(string query)
        {
            DataLinkMesWork1.DataAccess.ExecuteDataTable(query, out DataTable dt);
            return dt;
        }

        /// <summary>
        /// Takes the first cell of a one-row query; Convert.ToInt32 accepts whatever numeric type
        /// COUNT or MAX comes back as.
        /// </summary>
        static int Count(string query) => Convert.ToInt32(Sql(query).Rows[0][0]);

        static string Unique(string prefix) => prefix + Guid.NewGuid().ToString("N").Substring(0, 10);

        /// <summary>
        /// One cycle at OP010 as the line drives it (handover, WorkStart, values, QualityMask, MesRead):
        /// the server saves the quality, raises MesReadOver and releases the part by the mask itself.
        /// </summary>
        static DataRow Cycle(Terminal terminal, string engineID, object mask, string shown = null)
        {
            // The highest existing ID, or 0 on an empty table, marks where this cycle's record
            // starts. Every later check and the returned row use ID > lastRecord.
            int lastRecord = Count("SELECT IFNULL(MAX(ID), 0) FROM 测量数据发动机在线状态");
            // Drops older messages so the Received checks below see only this cycle's.
            lock (terminal.Messages) terminal.Messages.Clear();
            PlcMemory.SetFromLine("10010", engineID);
            PlcMemory.SetFromLine("10009", "1");
            // Writing 0 before 1 makes the handover a change even when 10044 was left at 1 by an
            // earlier cycle.
            PlcMemory.SetFromLine("10044", "0");
            PlcMemory.SetFromLine("10044", "1");
            // WorkStart is raised only after the handover is taken, since each tag change is
            // handled on its own thread.
            Assert.True(ServerFixture.WaitFor(() => MisDataFunction.Function.IsEngTypeGetOver_Read("OP010")));
            PlcMemory.SetFromLine("10501", "80.01");
            PlcMemory.SetFromLine("10502", "80.09");
            PlcMemory.SetFromLine("10503", "1");
            PlcMemory.SetFromLine("10504", "2");
            // The mask is written as given, whether string or boolean.
            PlcMemory.SetFromLine("10021", mask);
            PlcMemory.SetFromLine("10002", "1");
            Assert.True(ServerFixture.WaitFor(() => Convert.ToInt32(MIS_BASE.m_WorkStart_OpName["OP010"]) == 1));

            // Raising 10019 must be answered by 10020 going to 1.
            PlcMemory.SetFromLine("10019", "1");
            Assert.True(ServerFixture.WaitFor(() => Plc("10020") == "1"));
            // The terminal shows the mask as text, and a boolean false comes out as "0", which is
            // what shown is for.
            Assert.True(terminal.Received(m => m == "MES|ShowTimelyQuality|OP010|1&" + (shown ?? mask)));
            // Exactly one record is added per cycle.
            Assert.True(ServerFixture.WaitFor(() => Count("SELECT COUNT(*) FROM 测量数据发动机在线状态 WHERE ID > " + lastRecord) == 1));
            Assert.True(terminal.Received(m => m == "MES|MaterialList|OP010|1") && terminal.Received(m => m == "MES|OrderFormList|OP010|1"));
            Assert.True(terminal.Received(m => m.StartsWith("MES|ActuallyCount|OP010|")));

            // Ending the read and the work must drop 10020 and both release tags to 0, so the next
            // Cycle starts from the same state.
            PlcMemory.SetFromLine("10019", "0");
            PlcMemory.SetFromLine("10002", "0");
            Assert.True(ServerFixture.WaitFor(() => Plc("10020") == "0" && Plc("10051") == "0" && Plc("10008") == "0"));
            return Sql("SELECT 工位号, 是否合格, 目标时间 FROM 测量数据发动机在线状态 WHERE ID > " + lastRecord).Rows[0];
        }

        [Fact]
        public void FullCyclesSaveQualityAndReleaseThePartByItsQualityMask()
        {
            string engineID = Unique("MB-");
            // A release left set by an earlier test would hide this leave; its reset is a leave too.
            PlcMemory.SetFromLine("10051", "0");
            PlcMemory.SetFromLine("10008", "0");
            // Gives the server time to handle the reset before the first cycle.
            Thread.Sleep(500);
            using (Terminal terminal = new Terminal(MIS_BASE.MqttTargetTopic + "/OP010"))
            {
                // Mask "1" gives PASS; the masks "2" and false further down give FAIL.
                DataRow good = Cycle(terminal, engineID, "1");
                Assert.Equal("OP010", good["工位号"]);
                Assert.Equal("PASS", good["是否合格"]);
                Assert.Equal(60, Convert.ToInt32(good["目标时间"]));   // 目标循环时间, not the product ID 0
                DataTable index = Sql("SELECT Id_tagCF, 合格标志 FROM 测量数据合格索引 WHERE EngineID = '" + engineID + "'");
                Assert.Equal(1, Convert.ToInt32(index.Rows[0]["合格标志"]));   // the PLC's QualityMask
                // The items are linked through the index row's Id_tagCF. Their IsGoodBad 1 and 2
                // equal the values Cycle writes to 10503 and 10504.
                DataTable items = Sql("SELECT TagID, TagValue, IsGoodBad FROM 测量数据合格 WHERE Id_tagCF = " + index.Rows[0]["Id_tagCF"] + " AND TagID IN ('10501', '10502') ORDER BY TagID");
                Assert.Equal("80.01", items.Rows[0]["TagValue"]);
                Assert.Equal(1, Convert.ToInt32(items.Rows[0]["IsGoodBad"]));
                Assert.Equal(2, Convert.ToInt32(items.Rows[1]["IsGoodBad"]));

                Assert.Equal("FAIL", Cycle(terminal, Unique("MB-"), "2")["是否合格"]);
                // a controller answering the mask as a boolean: false is a bad part
                Assert.Equal("FAIL", Cycle(terminal, Unique("MB-"), false, "0")["是否合格"]);
            }
        }

        [Fact]
        public void AutomaticStationSavesItsCycleWithEngineAndPalletAtTheEndOfWork()
        {
            // OP080 uses the 80xxx tags for engine id, pallet 7, handover, work start and mask;
            // this test writes no read tag.
            string engineID = Unique("MA-");
            PlcMemory.SetFromLine("80010", engineID);
            PlcMemory.SetFromLine("80080", "7");
            PlcMemory.SetFromLine("80044", "0");
            PlcMemory.SetFromLine("80044", "1");
            // each change runs on its own pool thread: the handover must be taken before the work starts
            Assert.True(ServerFixture.WaitFor(() => MisDataFunction.Function.IsEngTypeGetOver_Read("OP080")));
            PlcMemory.SetFromLine("80002", "1");
            Assert.True(ServerFixture.WaitFor(() => Convert.ToInt32(MIS_BASE.m_WorkStart_OpName["OP080"]) == 1));
            PlcMemory.SetFromLine("80021", "2");
            // Ending the work is what saves the record here, after mask 2 has been written.
            PlcMemory.SetFromLine("80002", "0");

            Assert.True(ServerFixture.WaitFor(() => Count("SELECT COUNT(*) FROM 测量数据发动机在线状态 WHERE 发动机号 = '" + engineID + "'") == 1));
            DataTable record = Sql("SELECT 工位号, 托盘编号, 是否合格 FROM 测量数据发动机在线状态 WHERE 发动机号 = '" + engineID + "'");
            Assert.Equal("OP080", record.Rows[0]["工位号"]);
            Assert.Equal(7, Convert.ToInt32(record.Rows[0]["托盘编号"]));
            Assert.Equal("FAIL", record.Rows[0]["是否合格"]);
        }

        [Fact]
        public void UnknownBarcodeGivesTheNotice()
        {
            using (Terminal terminal = new Terminal(MIS_BASE.MqttTargetTopic + "/OP010"))
            {
                // Barcodes arrive as BarCode|T1|station|code; a fresh NONE- code is refused as
                // invalid.
                terminal.Publish("MesClient/OP010", "BarCode|T1|OP010|" + Unique("NONE-"));

                Assert.True(terminal.Received(m => m == "MES|Notice|OP010|1"));
                Assert.True(terminal.Received(m => m.StartsWith("MES|Notice_Resources|OP010|") && m.Contains("条码无效")));
            }
        }

        [Fact]
        public void KnownBarcodesCompleteTheMaterialsAndRaiseFixAllow()
        {
            string engineID = Unique("MM-");
            // A MOBY row and a finished type handover give the station an engine to scan parts
            // for.
            MisDataFun.OpName_MIS_MOBY_Insert("OP010", 1, "发动机A", engineID, 1, "DEMO-ORDER-01", 0, 0, "");
            MisDataFun.MesServer_Process_EngineTypeOver("OP010");
            PlcMemory.SetFromLine("10044", "1");
            // FixAllow starts off, so its later rise on 10066 comes from the scans.
            MIS_BASE.Write_FixAllow("OP010", false);
            using (Terminal terminal = new Terminal(MIS_BASE.MqttTargetTopic + "/OP010"))
            {
                // The first of two materials only lists the part and asks for the next scan, and
                // FixAllow stays 0.
                terminal.Publish("MesClient/OP010", "BarCode|T1|OP010|P1001-" + engineID);
                Assert.True(terminal.Received(m => m.StartsWith("MES|MaterialList_Resources|OP010|") && m.Contains("P1001-" + engineID)));
                Assert.True(terminal.Received(m => m.StartsWith("MES|Notice_Resources|OP010|") && m.Contains("请扫描物料")));
                Assert.Equal("0", Plc("10066"));

                terminal.Publish("MesClient/OP010", "BarCode|T1|OP010|P1002-" + engineID);
                // The second scan completes the list: FixAllow rises, and both parts are traced to
                // the engine.
                Assert.True(ServerFixture.WaitFor(() => Plc("10066") == "1"));
                Assert.Equal(2, Count("SELECT COUNT(*) FROM MES_装配数据_零部件追溯 WHERE 发动机号 = '" + engineID + "'"));
            }
        }

        [Fact]
        public void ScanWaitsForTheHandoverWhenTheStationsHandoverCannotBeRead()
        {
            // A station the PLC holds no tags for: its handover read fails.
            string opName = Unique("OPT");
            // A rule for material P1001 with prefix P1001- lets the barcode below match, so only
            // the failed handover can refuse it.
            Sql("INSERT INTO 电子看板_装配零件_临时表 (工位号, 物料号, 物料名称, 条码规则) VALUES ('" + opName + "', 'P1001', '缸盖螺栓', 'P1001-')");
            using (Terminal terminal = new Terminal(MIS_BASE.MqttTargetTopic + "/" + opName))
            {
                terminal.Publish("MesClient/" + opName, "BarCode|T1|" + opName + "|P1001-" + opName);
                Assert.True(terminal.Received(m => m.StartsWith("MES|Notice_Resources|" + opName + "|") && m.Contains("PLC未传递机型")));
                // Nothing is traced for a refused scan.
                Assert.Equal(0, Count("SELECT COUNT(*) FROM MES_装配数据_零部件追溯 WHERE 工位号 = '" + opName + "'"));
            }
        }

        [Fact]
        public void NgGoHoldsTheWorkpieceAndConfirmOkGoReleasesIt()
        {
            string engineID = Unique("MN-");
            MisDataFun.OpName_MIS_MOBY_Insert("OP010", 1, "发动机A", engineID, 3, "", 0, 0, "");
            using (Terminal terminal = new Terminal(MIS_BASE.MqttTargetTopic + "/OP010"))
            {
                // The repair replay takes the station's workpiece from its MOBY row.
                terminal.Publish("MesClient/OP010", "WEB|IsNeedRepaire|OP010|1");
                // Waits until the repair request has loaded this engine for OP010 before NgGO is
                // sent.
                Assert.True(ServerFixture.WaitFor(() => engineID.Equals(MIS_BASE.hashtable_EngineGetOver_EngineID["OP010"])));

                terminal.Publish("MesClient/OP010", "WEB|NgGO|OP010|1");
                string held = "SELECT COUNT(*) FROM 测量数据发动机不合格 WHERE 工位号 = 'OP010' AND 发动机号 = '" + engineID + "'";
                // The hold row is stored before FalseGO and ConfirmOkGo are written.
                Assert.True(ServerFixture.WaitFor(() => Count(held) == 1 && Plc("10008") == "1" && Plc("10051") == "0"));

                terminal.Publish("MesClient/OP010", "WEB|ConfirmOkGo|OP010|1");
                // ConfirmOkGo deletes the hold row, raises 10051 and brings 10008 back to 0.
                Assert.True(ServerFixture.WaitFor(() => Count(held) == 0 && Plc("10051") == "1"));
                Assert.Equal("0", Plc("10008"));
            }
        }

        [Fact]
        public void HeartbeatIsEchoed()
        {
            // The heartbeat on 10014 is echoed to 10015 in both directions, first 1 and then 0.
            PlcMemory.SetFromLine("10014", "1");
            Assert.True(ServerFixture.WaitFor(() => Plc("10015") == "1"));
            PlcMemory.SetFromLine("10014", "0");
            Assert.True(ServerFixture.WaitFor(() => Plc("10015") == "0"));
        }
    }
}
