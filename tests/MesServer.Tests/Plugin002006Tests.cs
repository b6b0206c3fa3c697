/*
 * Drives plug-ins 002 and 006 end to end. Products are inserted as execution-list rows, PLC tags
 * are set with edges the way the line sets them, and barcode, web and print messages go through
 * TransferInfToMES. Results are read back from PLC tags, database rows and terminal messages.
 * HandOver has to come before a scan or a Save, because scans and check-out act on the product it
 * checked in. Tests that expect a refusal skip HandOver on purpose. Each test clears the flags it
 * asserts on first, since stations keep their state across tests in the shared server.
 */
using System;
using System.Data;
using System.Threading;
using DataLinkMesWork1;
using DeviceDriver_BasicData;
using MesServerWork;
using MisDataFunDll;
using Xunit;

namespace MesServer.Tests
{
    /// <summary>
    /// Plug-ins 002 (OP020, OP021) and 006 (OP025, OP026) as the program drives them: PLC tags set as
    /// the line sets them, terminal messages through TransferInfToMES, the MOM stand-in behind them.
    /// A station's tags are 站序*1000 + type code (OP020: EngineID 20010, handover 20044, FixAllow 20066).
    /// </summary>
    [Collection("Server")]
    public class Plugin002006Tests
    {
        static string NewProduct(string box = "")
        {
            // A fresh serial for each call keeps MOM and database rows from different tests and
            // runs apart.
            string sn = "SN" + Guid.NewGuid().ToString("N").Substring(0, 10);
            DataAccess.ExecuteSQL("INSERT INTO [生产计划_派工订单_执行列表] ([发动机号], [订单号], [产品型号], [机型代码], [箱体码]) VALUES ('" + sn + "', 'DEMO-ORDER-01', 'PACK-DEMO', 1, '" + box + "')");
            return sn;
        }

        /// <summary>
        /// Example: Tag(20, 44) = 20*1000 + 44 = "20044", OP020's handover signal.
        /// </summary>
        static string Tag(int station, int code) => (station * 1000 + code).ToString();

        static string Value(int station, int code)
        {
            MIS_BASE.Read_TagID(Tag(station, code), out object v);
            // Convert.ToString turns a missing (null) value into "", so the comparisons below do
            // not throw.
            return Convert.ToString(v);
        }

        /// <summary>
        /// A flag can read back as "1" or as "True", and both count as raised.
        /// </summary>
        static bool On(int station, int code) => Value(station, code) == "1" || Value(station, code) == "True";

        static string Scalar(string sql)
        {
            DataAccess.ExecuteDataTable(sql, out DataTable dt);
            // Gives "" when the query returns no table or no rows, so asserts compare with ""
            // instead of catching.
            return dt != null && dt.Rows.Count > 0 ? dt.Rows[0][0].ToString() : "";
        }

        /// <summary>The PLC hands the product over (type 44 rising): the plug-in checks it in at the MOM.</summary>
        static void HandOver(int station, string sn)
        {
            // "OP0" + station gives "OP020" for station 20, so this helper only fits two-digit
            // station numbers. Clearing FixAllow first means a later On(station, 66) shows that
            // this check-in set it.
            MIS_BASE.Write_FixAllow("OP0" + station, false);
            PlcMemory.SetFromLine(Tag(station, 9), "1");
            PlcMemory.SetFromLine(Tag(station, 10), sn);
            // The handover signal is dropped and held low for 300 ms before it rises, so the
            // change from 0 to 1 is seen as a new edge even if it was already 1.
            PlcMemory.SetFromLine(Tag(station, 44), "0");
            Thread.Sleep(300);
            PlcMemory.SetFromLine(Tag(station, 44), "1");
        }

        /// <summary>The PLC asks for the save (type 19 rising) with the station's quality value and mask.
        /// A finish left by an earlier test (PalletGO) is cleared: 19 may already be 0, so no falling edge clears it.</summary>
        static void Save(int station, string quality, string mask)
        {
            // Clearing the finish flag first means a later On(station, 303) comes from this save.
            MIS_BASE.Write_MesWorkFinish("OP0" + station, false);
            PlcMemory.SetFromLine(Tag(station, 501), quality);
            PlcMemory.SetFromLine(Tag(station, 21), mask);
            PlcMemory.SetFromLine(Tag(station, 19), "0");
            // The result of this wait is ignored: if tag 302 never reads "-99", the save is still
            // raised once the wait times out.
            ServerFixture.WaitFor(() => Value(station, 302) == "-99");
            PlcMemory.SetFromLine(Tag(station, 19), "1");
        }

        [Fact]
        public void Cycle002_CheckInMaterialScanSaveAndCheckOut()
        {
            string sn = NewProduct();
            // The terminal subscribes before the handover so that no screen refresh is missed.
            using (Terminal terminal = new Terminal(MIS_BASE.MqttTargetTopic + "/OP020"))
            {
                HandOver(20, sn);
                // Checked in; the terminal's screens ("5123"/"1111") are refreshed with the new product.
                foreach (string screen in new[] { "ShowMoby", "ProcessList", "MaterialList", "PicShow" })
                {
                    // Each refresh must arrive in its exact form within 10 s; the screen name is
                    // the failure message.
                    Assert.True(terminal.Received(m => m == "MES|" + screen + "|OP020|1", 10000), screen);
                }
                Assert.True(terminal.Received(m => m.StartsWith("MES|ShowMoby_Resources|OP020|") && m.Contains(sn)));
            }
            // The bolt on the part list is still to be scanned.
            Assert.True(ServerFixture.WaitFor(() => Scalar("SELECT [变速器序列号] FROM [测量数据工位_监控系统_MOBY] WHERE [工位号] = 'OP020'") == sn));
            // Return code "0" on the check-in interface row marks a check-in the MOM accepted.
            Assert.Equal("0", Scalar("SELECT [返回代码] FROM [MOM_接口_Moby] WHERE [接口名称] = 'miFindCustomAndSfcData' AND [发动机号] = '" + sn + "'"));
            // After the check-in, FixAllow is still off until the bolt on the part list is
            // scanned.
            Assert.False(On(20, 66));

            MisDataFun.TransferInfToMES("BarCode|Scan|OP020|M8-" + sn);
            Assert.True(ServerFixture.WaitFor(() => On(20, 66)));
            Assert.Equal("M8-" + sn, Scalar("SELECT [物料条码] FROM [电子看板_装配零件_临时表] WHERE [工位号] = 'OP020'"));

            // Writes 20501 = 25.1 and mask 20021 = 1, then raises 20019.
            Save(20, "25.1", "1");
            Assert.True(ServerFixture.WaitFor(() => On(20, 303), 10000));
            // Mask "1" comes back as result 1 in 20302 and as 合格标志 1 in the quality index.
            Assert.Equal("1", Value(20, 302));
            Assert.Equal("1", Scalar("SELECT [合格标志] FROM [测量数据合格索引] WHERE [EngineID] = '" + sn + "' AND [工位号] = 'OP020'"));
            Assert.Equal("0", Scalar("SELECT [返回代码] FROM [MOM_接口_Moby] WHERE [接口名称] = 'dataCollectForSfcEx' AND [发动机号] = '" + sn + "'"));
            Assert.Equal("M8-" + sn, Scalar("SELECT [物料条码] FROM [MES_装配数据_零部件追溯] WHERE [发动机号] = '" + sn + "'"));
        }

        [Fact]
        public void Save002_CheckOutRefusedByMomHoldsThePart()
        {
            string sn = NewProduct();
            // The error type is cleared so that the 1000 awaited below comes from this save.
            MIS_BASE.Write_MesErrorType("OP020", 0);
            // Only the serial is set, with no HandOver, so the product is never checked in at the
            // MOM.
            PlcMemory.SetFromLine(Tag(20, 10), sn);

            Save(20, "25.0", "1");

            // Never checked in: the MOM refuses the check-out, the PLC is not released.
            Assert.True(ServerFixture.WaitFor(() => Value(20, 300) == "1000", 10000));
            Assert.False(On(20, 303));
            // Return code "4" on the check-out row is the MOM's refusal.
            Assert.Equal("4", Scalar("SELECT [返回代码] FROM [MOM_接口_Moby] WHERE [接口名称] = 'dataCollectForSfcEx' AND [发动机号] = '" + sn + "'"));
        }

        [Fact]
        public void Barcode002_PalletGlueAndCoverChecks()
        {
            string box = "BOX" + Guid.NewGuid().ToString("N").Substring(0, 8);
            string sn = NewProduct(box);
            string cover = "P000" + Guid.NewGuid().ToString("N").Substring(0, 20);
            // The cover is registered with quality flag 1 at OP090, which lets the cover scan
            // pass.
            DataAccess.ExecuteSQL("INSERT INTO [测量数据合格索引] ([EngineID], [工位号], [合格标志]) VALUES ('" + cover + "', 'OP090', 1)");
            // 21054 is cleared so that a match from the box scan is visible.
            PlcMemory.SetFromLine(Tag(21, 54), "0");
            HandOver(21, sn);
            Assert.True(ServerFixture.WaitFor(() => Scalar("SELECT [变速器序列号] FROM [测量数据工位_监控系统_MOBY] WHERE [工位号] = 'OP021'") == sn));

            MisDataFun.TransferInfToMES("BarCode|Scan|OP021|" + box);
            // The matching box code sets type 54 but does not release the station yet.
            Assert.True(ServerFixture.WaitFor(() => On(21, 54)));
            Assert.False(On(21, 66));

            MisDataFun.TransferInfToMES("BarCode|Scan|OP021|" + cover);
            // The cover scan releases FixAllow and writes one glue-time row linking product and
            // cover.
            Assert.True(ServerFixture.WaitFor(() => On(21, 66)));
            Assert.Equal("1", Scalar("SELECT COUNT(*) FROM [工位_涂胶时间差] WHERE [工件编号] = '" + sn + "' AND [物料码值] = '" + cover + "'"));
        }

        [Fact]
        public void Barcode002_CoverWithNgQualityIsRefused()
        {
            string box = "BOX" + Guid.NewGuid().ToString("N").Substring(0, 8);
            string sn = NewProduct(box);
            string cover = "P000" + Guid.NewGuid().ToString("N").Substring(0, 20);
            // Quality flag 2 at OP090 makes this cover NG.
            DataAccess.ExecuteSQL("INSERT INTO [测量数据合格索引] ([EngineID], [工位号], [合格标志]) VALUES ('" + cover + "', 'OP090', 2)");
            PlcMemory.SetFromLine(Tag(21, 54), "0");
            HandOver(21, sn);
            Assert.True(ServerFixture.WaitFor(() => Scalar("SELECT [变速器序列号] FROM [测量数据工位_监控系统_MOBY] WHERE [工位号] = 'OP021'") == sn));
            MisDataFun.TransferInfToMES("BarCode|Scan|OP021|" + box);
            Assert.True(ServerFixture.WaitFor(() => On(21, 54)));

            MisDataFun.TransferInfToMES("BarCode|Scan|OP021|" + cover);

            // The glue-time row shows that the scan was handled. The 500 ms pause then gives a
            // wrong release time to appear before FixAllow is checked.
            Assert.True(ServerFixture.WaitFor(() => Scalar("SELECT COUNT(*) FROM [工位_涂胶时间差] WHERE [物料码值] = '" + cover + "'") == "1"));
            Thread.Sleep(500);
            Assert.False(On(21, 66));
            // The refused cover is not recorded as material.
            Assert.Equal("", Scalar("SELECT [物料条码] FROM [电子看板_装配零件_临时表] WHERE [工位号] = 'OP021'"));
        }

        [Fact]
        public void Quality002_RealTimeDataShowsADecimalValue()
        {
            using (Terminal terminal = new Terminal(MIS_BASE.MqttTargetTopic + "/OP020"))
            {
                PlcMemory.SetFromLine(Tag(20, 501), "46.5");
                // A 0-to-1 edge on type 65 asks for real-time quality.
                PlcMemory.SetFromLine(Tag(20, 65), "0");
                Thread.Sleep(300);
                PlcMemory.SetFromLine(Tag(20, 65), "1");

                // The payload has to carry 46.5 unchanged, with the decimal part kept.
                Assert.True(terminal.Received(m => m.StartsWith("MES|ShowTimelyQuality_Resources|OP020|") && m.Contains("\"测量项目1\":\"46.5\"")));
            }
        }

        [Fact]
        public void Web002_IniSingalToWebSendsFlagsAndRaisedAlarm()
        {
            using (var terminal = new Terminal("MesServer/OP020"))
            {
                MIS_BASE.Write_FixAllow("OP020", true);
                // Tag 92001 is raised, so the init reply has to include that active alarm.
                PlcMemory.SetFromLine("92001", "1");

                MisDataFun.TransferInfToMES("WEB|IniSingalToWeb|OP020|1");

                Assert.True(terminal.Received(m => m == "MES|FixAllow|OP020|1"));
                Assert.True(terminal.Received(m => m.StartsWith("MES|PlcAlarm|OP020|92001&1&拧紧枪故障&设备报警")));
                // The alarm is also logged with state 1.
                Assert.True(ServerFixture.WaitFor(() => Scalar("SELECT COUNT(*) FROM [报警工位记录表] WHERE [TagId] = 92001 AND [状态] = 1") != "0"));
            }
        }

        [Fact]
        public void Cycle006_CheckInSaveAndCheckOutWithThePlcMask()
        {
            string sn = NewProduct();
            HandOver(25, sn);
            // At OP025 the check-in alone sets FixAllow, with no scan needed.
            Assert.True(ServerFixture.WaitFor(() => On(25, 66)));
            Assert.Equal(sn, Scalar("SELECT [变速器序列号] FROM [测量数据工位_监控系统_MOBY] WHERE [工位号] = 'OP025'"));

            // Mask "2" is written as the PLC's result, and it comes back in 25302 and in the index
            // as 2.
            Save(25, "3.71", "2");

            Assert.True(ServerFixture.WaitFor(() => On(25, 303), 10000));
            Assert.Equal("2", Value(25, 302));
            Assert.Equal("2", Scalar("SELECT [合格标志] FROM [测量数据合格索引] WHERE [EngineID] = '" + sn + "' AND [工位号] = 'OP025'"));
            Assert.Equal("0", Scalar("SELECT [返回代码] FROM [MOM_接口_Moby] WHERE [接口名称] = 'dataCollectForSfcEx' AND [发动机号] = '" + sn + "'"));
        }

        [Fact]
        public void HandOver006_RefusedCheckInKeepsTheStationLocked()
        {
            string sn = NewProduct();
            // The product was completed at OP025 before: the MOM refuses a second check-in there.
            MisDataSaveDate.CallWebService.Call_miFindCustomAndSfcData("OP025", sn, out string code, out string message);
            MisDataSaveDate.CallWebService.Call_sfcComplete("OP025", sn, 1, out code, out message);
            Assert.Equal("0", code);
            // The error type is cleared so the 1000 awaited below comes from this handover.
            MIS_BASE.Write_MesErrorType("OP025", 0);

            HandOver(25, sn);

            Assert.True(ServerFixture.WaitFor(() => Value(25, 300) == "1000"));
            Assert.False(On(25, 66));
            // The monitoring row for OP025 does not take the refused product.
            Assert.NotEqual(sn, Scalar("SELECT [变速器序列号] FROM [测量数据工位_监控系统_MOBY] WHERE [工位号] = 'OP025'"));
        }

        [Fact]
        public void Barcode006_PalletMismatchRaisesKanbanErrAndTheRightPalletReleases()
        {
            string box = "BOX" + Guid.NewGuid().ToString("N").Substring(0, 8);
            string sn = NewProduct(box);
            PlcMemory.SetFromLine(Tag(26, 54), "0");
            // 26304 is cleared so the mismatch flag can be seen rising.
            PlcMemory.SetFromLine(Tag(26, 304), "0");
            HandOver(26, sn);
            Assert.True(ServerFixture.WaitFor(() => Scalar("SELECT [变速器序列号] FROM [测量数据工位_监控系统_MOBY] WHERE [工位号] = 'OP026'") == sn));

            // The wrong box code sets 26304 and keeps the station locked.
            MisDataFun.TransferInfToMES("BarCode|Scan|OP026|BOX-OTHER");
            Assert.True(ServerFixture.WaitFor(() => On(26, 304)));
            Assert.False(On(26, 66));

            MisDataFun.TransferInfToMES("BarCode|Scan|OP026|" + box);
            Assert.True(ServerFixture.WaitFor(() => On(26, 66)));
        }

        [Fact]
        public void Web006_PalletGoFinishesTheStationsOwnWork()
        {
            // The finish flag is cleared so that 25303 comes from PalletGO.
            MIS_BASE.Write_MesWorkFinish("OP025", false);

            MisDataFun.TransferInfToMES("WEB|PalletGO|OP025|1");

            Assert.True(ServerFixture.WaitFor(() => On(25, 303)));
        }

        [Fact]
        public void Print006_LabelFromMomReachesTheBroker()
        {
            string sn = NewProduct();
            // The product is checked in at the MOM first, so the label request finds it there.
            MisDataSaveDate.CallWebService.Call_miFindCustomAndSfcData("OP025", sn, out string code, out string message);
            using (var printer = new Terminal("MesPrint"))
            {
                MisDataFun.TransferInfToMES("PrintCode|Print|OP025|" + sn);

                // The print job goes to the "MesPrint" topic with OP025's printer and template,
                // and the serial fills both the barcode and a text field.
                Assert.True(printer.Received(m => m.StartsWith("OPPrint~1~ZT411OP025~Label01OP025|BarCode^Code0^" + sn + "|TEXT^TEXT1^OP025|TEXT^TEXT0^" + sn)));
                // The print record keeps the product model that NewProduct inserted.
                Assert.Equal("PACK-DEMO", Scalar("SELECT [LeftBottom] FROM [工位_打码记录] WHERE [BarCode] = '" + sn + "'"));
            }
        }
    }
}
