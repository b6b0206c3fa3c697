/*
 * Runs the older station plug-ins end to end. Each test either writes PLC tags the way the line
 * would or sends a command string through MisDataFun.TransferInfToMES. It then polls tags and
 * database tables until the running program has reacted. Tag IDs are the station sequence times
 * 1000 plus a tag-type offset: 51 and 44 give 51044, the type-done signal of OP051. The polling
 * uses ServerFixture.WaitFor, because the plug-ins answer on their own schedule. Products and
 * serials get fresh codes from Id, so queries filtered on them see only this run's rows.
 */
using System;
using System.Data;
using DataLinkMesWork1;
using DeviceDriver_BasicData;
using MisDataFunDll;
using Xunit;

namespace MesServer.Tests
{
    /// <summary>
    /// The older plug-ins through the host's FunWork(string): 003 (OP050 paired with OP051),
    /// 005 (OP053), 013 (OP056 paired with OP057), 014 (OP059), 015 (OP062). PLC events are set
    /// as the line sets them; the running program hands them to the station's plug-in.
    /// </summary>
    [Collection("Server")]
    public class PluginOldTests
    {
        /// <summary>
        /// Appends the first 8 hex digits of a new GUID to the prefix, so "M" yields something like
        /// "M" plus 8 hex characters.
        /// </summary>
        static string Id(string prefix) => prefix + Guid.NewGuid().ToString("N").Substring(0, 8);

        /// <summary>
        /// Goes through SetFromLine, so the write arrives as a line event; the numeric tag ID is
        /// passed as its decimal string.
        /// </summary>
        static void Set(int tagID, object value) => PlcMemory.SetFromLine(tagID.ToString(), value);

        /// <summary>
        /// Returns the tag value as text, so assertions compare strings such as "0" and "1".
        /// </summary>
        static string Tag(int tagID) => PlcMemory.Text(PlcMemory.Read(tagID.ToString()));

        /// <summary>
        /// Polls for up to WaitFor's default 5000 ms and returns false if the tag never reaches the
        /// value, which fails the caller's Assert.True.
        /// </summary>
        static bool TagIs(int tagID, string value) => ServerFixture.WaitFor(() => Tag(tagID) == value);

        static int Rows(string sql)
        {
            DataAccess.ExecuteDataTable(sql, out DataTable dt);
            // A null table counts as zero rows, so a polling condition keeps waiting instead of
            // throwing.
            return dt == null ? 0 : dt.Rows.Count;
        }

        /// <summary>
        /// Succeeds only once a pop-up message row exists with exactly this station and this text;
        /// the tests use it to check the prompts and refusals a plug-in shows.
        /// </summary>
        static bool Notice(string op, string text) =>
            ServerFixture.WaitFor(() => Rows("SELECT [ID] FROM [MES界面显示_弹窗消息] WHERE [工位号] = '" + op + "' AND [Notice] = '" + text + "'") > 0);

        /// <summary>A product at a station: type ID, type, serial, pallet state; then the type-done signal (44) rises.</summary>
        static void Product(int seq, int typeID, string type, string engineID, int palletInfo = 1)
        {
            // Station base: sequence 51 gives 51000, so the writes below go to 51044, 51009,
            // 51011, 51010 and 51022.
            int b = seq * 1000;
            // Dropping 44 to 0 first makes the final write a rise from 0 to 1, even when an
            // earlier test left the signal at 1.
            Set(b + 44, 0);
            Set(b + 9, typeID.ToString());
            Set(b + 11, type);
            Set(b + 10, engineID);
            Set(b + 22, palletInfo.ToString());
            // Written last, after all the product data, so the data is already in place when the
            // signal rises.
            Set(b + 44, 1);
        }

        [Fact]
        public void P003SubLineMatchingTheMainLineTypeIsAllowedToFix()
        {
            string main = Id("M"), sub = Id("S");
            // Clears OP050's FixAllow tag (type 66, as StartTests checks), so the wait below can
            // only pass if this run sets it.
            Set(50066, 0);
            // The main-line part at OP051 goes in first, so it is already waiting when the
            // sub-line part at OP050 arrives; both carry type ID 7.
            Product(51, 7, "T7", main);
            Product(50, 7, "T7", sub);

            Assert.True(TagIs(50066, "1"));
            Assert.Equal("1", Tag(50069));
            // Exactly one pairing row must link this sub serial to this main serial.
            Assert.True(ServerFixture.WaitFor(() => Rows("SELECT [ID] FROM [测量数据_主线子线_匹配关系] WHERE [子线发动机号] = '" + sub + "' AND [主线发动机号] = '" + main + "'") == 1));
        }

        [Fact]
        public void P003TypeMismatchIsRefused()
        {
            Set(50066, 0);
            // Both result tags are reset, so the checks below see only this run's outcome.
            Set(50068, 0);
            // Main line carries type ID 8 while the sub line carries 7, which is the mismatch
            // under test.
            Product(51, 8, "T8", Id("M"));
            Product(50, 7, "T7", Id("S"));

            // The test expects 50068 to rise and the mismatch notice to appear, while 50069 and
            // FixAllow stay 0.
            Assert.True(TagIs(50068, "1"));
            Assert.True(Notice("OP050", "匹配失败，工件型号不匹配！"));
            Assert.Equal("0", Tag(50069));
            Assert.Equal("0", Tag(50066));
        }

        [Fact]
        public void P013SubLineReachesFixAllowAfterTwoMatchedParts()
        {
            Set(56066, 0);
            // A single main-line part at OP057 serves both sub-line parts below; no second
            // Product(57) is sent.
            Product(57, 9, "T9", Id("M"));
            Product(56, 9, "T9", Id("S"));
            // After the first sub part, 56069 is set and the stored match count is 1, but fix is
            // not yet allowed.
            Assert.True(TagIs(56069, "1"));
            Assert.True(ServerFixture.WaitFor(() => Rows("SELECT [工位号] FROM [测量数据工位_子线匹配数量] WHERE [工位号] = 'OP056' AND [匹配数量] = 1") == 1));
            Assert.Equal("0", Tag(56066));

            // A second sub part with a new serial brings FixAllow to 1 and resets the stored count
            // to 0.
            Product(56, 9, "T9", Id("S"));
            Assert.True(TagIs(56066, "1"));
            Assert.True(ServerFixture.WaitFor(() => Rows("SELECT [工位号] FROM [测量数据工位_子线匹配数量] WHERE [工位号] = 'OP056' AND [匹配数量] = 0") == 1));
        }

        [Fact]
        public void P013PartNotReadyEndsVerificationWithoutMatching()
        {
            Set(56007, 0);
            Set(56066, 0);
            // Pallet state 2 instead of the default 1; the test expects 56007 to rise while
            // FixAllow stays 0.
            Product(56, 9, "T9", Id("S"), palletInfo: 2);

            Assert.True(TagIs(56007, "1"));
            Assert.Equal("0", Tag(56066));
        }

        [Fact]
        public void P013WebCommandsNeedTheMainLinePairing()
        {
            MisDataFun.TransferInfToMES("WEB|OnLineState|OP056|2");
            // Both OP056 and OP057 get line state 2, but only OP056's tag 56079 and its line-state
            // row change; 57079 is expected to stay 0.
            MisDataFun.TransferInfToMES("WEB|OnLineState|OP057|2");

            Assert.True(TagIs(56079, "2"));
            Assert.True(ServerFixture.WaitFor(() => Rows("SELECT [工位号] FROM [测量数据工位_监控系统_线态] WHERE [工位号] = 'OP056' AND [线态] = '2'") == 1));
            Assert.Equal("0", Tag(57079));
        }

        /// <summary>Scans a gearbox serial at a line-entry station in position, before it has the MES type.</summary>
        static void ScanSerial(int seq, string serial)
        {
            int b = seq * 1000;
            // Offsets 2 and 330 set to 1 and offset 5 set to 0 put the station in position before
            // the scan.
            Set(b + 2, 1);
            Set(b + 330, 1);
            Set(b + 5, 0);
            System.Threading.Thread.Sleep(1000); // the WorkStart handler clears the station first
            // The station name is "OP0" plus the sequence, so 53 gives "OP053" and 62 gives
            // "OP062".
            MisDataFun.TransferInfToMES("BarCode|T|OP0" + seq + "|" + serial);
        }

        [Fact]
        public void P005SerialGetsTheOrderTypeAndRecipeThenRfidMatchAllowsFix()
        {
            // Each test in this class uses its own suffix (01 to 04) after a fresh code, so the
            // serials stay distinct.
            string serial = Id("BQ*") + "*01";
            Set(53066, 0);
            ScanSerial(53, serial);

            // After the scan, 53005 rises and the MES type ID, type, serial, order and recipe list
            // appear at offsets 073, 075, 074, 116 and 500, taken from OP053's demo data.
            Assert.True(TagIs(53005, "1"));
            Assert.Equal("301", Tag(53073));
            Assert.Equal("BJ-6T", Tag(53075));
            Assert.Equal(serial, Tag(53074));
            Assert.Equal("ORD-053", Tag(53116));
            Assert.Equal("10,11,12,13", Tag(53500));

            // The RFID product carries the same type ID, type and serial that MES wrote, which is
            // what allows fix.
            Product(53, 301, "BJ-6T", serial);
            Assert.True(TagIs(53066, "1"));
        }

        [Fact]
        public void P005SerialAlreadyOnTheLineIsRefused()
        {
            // This serial already exists in the demo data, so the duplicate notice is expected and
            // 53005 stays 0.
            ScanSerial(53, "BQ*DEMO*0001");

            Assert.True(Notice("OP053", "变速器序列号 重号,请确认！"));
            Assert.Equal("0", Tag(53005));
        }

        [Fact]
        public void P005RepairOfAStoredProductWithoutPalletCodeRunsItsTypeCheck()
        {
            // Replaces OP053's stored product with one whose pallet number is empty.
            DataAccess.ExecuteSQL("DELETE FROM [测量数据工位_监控系统_MOBY] WHERE [工位号] = 'OP053'");
            DataAccess.ExecuteSQL("INSERT INTO [测量数据工位_监控系统_MOBY] ([工位号], [订单号], [机型代码], [发动机型号], [变速器序列号], [托盘号]) VALUES ('OP053', 'ORD-053', 301, 'BJ-6T', '" + Id("BQ*") + "*04', '')");
            // Removes earlier "scan material" notices, so the Notice wait below can only succeed
            // on one raised by this repair command.
            DataAccess.ExecuteSQL("DELETE FROM [MES界面显示_弹窗消息] WHERE [工位号] = 'OP053' AND [Notice] = '请扫描物料！'");

            MisDataFun.TransferInfToMES("WEB|IsNeedRepaire|OP053|1");

            // The type check ran again: the type's material is still to be scanned.
            Assert.True(Notice("OP053", "请扫描物料！"));
        }

        [Fact]
        public void P014SerialThenRfidMatchThenSaveGoesOnLine()
        {
            string serial = Id("BQ*") + "*02";
            Set(59066, 0);
            Set(59019, 0);
            ScanSerial(59, serial);
            Assert.True(TagIs(59005, "1"));
            // MES type ID 302 comes from the scan; the RFID product below must match it.
            Assert.Equal("302", Tag(59073));

            Product(59, 302, "BJ-8T", serial);
            Assert.True(TagIs(59066, "1"));

            // Raising the save request 59019 after fix is allowed; 59020 should answer, 59051
            // should become 1, and one on-line row should hold this serial at OP059.
            Set(59019, 1);
            Assert.True(TagIs(59020, "1"));
            Assert.Equal("1", Tag(59051));
            Assert.Equal(1, Rows("SELECT [ID] FROM [北汽福田变速器序列号总线上线] WHERE [变速器序列号] = '" + serial + "' AND [工位号] = 'OP059'"));
        }

        [Fact]
        public void P014RfidTypeOtherThanMesIsRefused()
        {
            string serial = Id("BQ*") + "*03";
            Set(59066, 0);
            ScanSerial(59, serial);
            Assert.True(TagIs(59005, "1"));

            // RFID type ID 303 differs from the 302 that MES wrote, so FixAllow stays 0 and the
            // mismatch notice is expected.
            Product(59, 303, "BJ-9T", serial);
            Assert.True(Notice("OP059", "码块RFID机型与MES机型不匹配！"));
            Assert.Equal("0", Tag(59066));
        }

        [Fact]
        public void P014HandshakeResetClearsTheNokSignal()
        {
            Set(59019, 0);
            // Product tags are written directly, without the type-done rise, before FalseGO sets
            // the NOK tag 59008.
            Set(59009, "302");
            Set(59011, "BJ-8T");
            Set(59010, Id("BQ*") + "*04");
            MisDataFun.TransferInfToMES("WEB|FalseGO|OP059|1");
            Assert.True(TagIs(59008, "1"));

            Set(59019, 1);
            Assert.True(TagIs(59020, "1"));
            // Dropping the save request back to 0 ends the handshake: 59020 returns to 0 and 59008
            // is cleared.
            Set(59019, 0);
            Assert.True(TagIs(59020, "0"));
            Assert.True(TagIs(59008, "0"));
        }

        [Fact]
        public void P015MaterialScannedForTheTypeAllowsFixAndTheSaveEndsTheCycle()
        {
            string engineID = Id("E");
            Set(62066, 0);
            Set(62019, 0);
            Set(62020, 0);
            // Type ID 11 at OP062 needs a material scan first, so the prompt appears and FixAllow
            // stays 0.
            Product(62, 11, "BJ-6T", engineID);
            Assert.True(Notice("OP062", "请扫描物料！"));
            Assert.Equal("0", Tag(62066));

            // A barcode of the form "M62A-" plus the engine ID is accepted as the listed material
            // and allows fix.
            MisDataFun.TransferInfToMES("BarCode|T|OP062|M62A-" + engineID);
            Assert.True(TagIs(62066, "1"));

            // Measurement tags 501 to 504 and 021 are filled before the save request 62019 rises.
            Set(62501, 1);
            Set(62502, "50.5");
            Set(62503, "55");
            Set(62504, "45");
            Set(62021, 1);
            Set(62019, 1);
            Assert.True(TagIs(62020, "1"));
            // After 62020 answers, the engine's on-line status row is marked passed, a pass index
            // row and the 50.5 value are stored, and the scanned material is traced to this
            // engine.
            Assert.True(ServerFixture.WaitFor(() => Rows("SELECT [ID] FROM [测量数据发动机在线状态] WHERE [工位号] = 'OP062' AND [发动机号] = '" + engineID + "' AND [是否合格] = '1'") == 1));
            Assert.Equal(1, Rows("SELECT [Id_tagCF] FROM [测量数据合格索引] WHERE [EngineID] = '" + engineID + "' AND [合格标志] = 1"));
            Assert.Equal(1, Rows("SELECT [TagID] FROM [测量数据合格] WHERE [EngineID] = '" + engineID + "' AND [TagValue] = '50.5'"));
            Assert.Equal(1, Rows("SELECT [ID] FROM [MES_装配数据_零部件追溯] WHERE [发动机号] = '" + engineID + "' AND [物料条码] = 'M62A-" + engineID + "'"));
        }

        [Fact]
        public void P015BarcodeOfNoListedMaterialIsRefused()
        {
            // The "XX-" prefix matches no material listed for OP062, so the invalid-barcode notice
            // is expected.
            MisDataFun.TransferInfToMES("BarCode|T|OP062|XX-" + Id("B"));

            Assert.True(Notice("OP062", "条码无效,请确认"));
        }
    }
}
