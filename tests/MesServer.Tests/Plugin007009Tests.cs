/*
 * Drives plug-ins 007, 008 and 009 by writing PLC tags through PlcMemory and sending terminal
 * messages through TransferInfToMES. The tests then poll result tags and query database rows.
 * SetSlots fills the eight code tags before a handover pulse. StartTightening must release a
 * product before Tighten reports bolt results. Tighten writes only OP036 tags, so OP037's test
 * sends its single torque group itself. Each test clears the done or error tags it awaits first,
 * because the shared server keeps tag values between tests.
 */
using System;
using System.Data;
using DeviceDriver_BasicData;
using DataLinkMesWork1;
using MisDataFunDll;
using Xunit;

namespace MesServer.Tests
{
    /// <summary>
    /// Plug-ins 007 (OP030, material check), 008 (OP033, cells) and 009 (OP036/OP037, manual tightening),
    /// reached as the program reaches them: PLC changes and terminal messages through
    /// MisDataFun.TransferInfToMES. A station's tags are 站序*1000 + type code.
    /// </summary>
    [Collection("Server")]
    public class Plugin007009Tests
    {
        /// <summary>
        /// A prefix plus 10 hex characters gives a new code on every call.
        /// </summary>
        static string Id(string prefix) => prefix + Guid.NewGuid().ToString("N").Substring(0, 10);

        /// <summary>
        /// Gives null for a tag that has no value.
        /// </summary>
        static string Tag(string tagID) => PlcMemory.Read(tagID)?.ToString();

        static string Scalar(string sql)
        {
            DataAccess.ExecuteDataTable(sql, out DataTable dt);
            // Gives null when no row comes back (unlike "" in the other test classes), so an
            // assert against a value fails instead of matching.
            return dt.Rows.Count > 0 ? dt.Rows[0][0].ToString() : null;
        }

        /// <summary>The eight codes of tags 200-207; slot "empty" (0-7) stays empty.</summary>
        static string[] SetSlots(int station, int empty = -1)
        {
            string[] codes = new string[8];
            for (int i = 0; i < 8; i++)
            {
                // Example: SetSlots(30, empty: 2) writes 30200-30207 with new codes and writes ""
                // to 30202.
                codes[i] = i == empty ? "" : Id("C" + i + "-");
                PlcMemory.SetFromLine((station * 1000 + 200 + i).ToString(), codes[i]);
            }
            return codes;
        }

        static void Pulse(string tagID)
        {
            // The tag is held low for 300 ms before it rises, so the rise is a new edge even if
            // the tag was already 1.
            PlcMemory.SetFromLine(tagID, 0);
            System.Threading.Thread.Sleep(300);
            PlcMemory.SetFromLine(tagID, 1);
        }

        [Fact]
        public void Op030ChecksEightMaterialsWithTheMomAndRecordsEachPass()
        {
            // The done flag is cleared so the wait below sees this cycle finish.
            PlcMemory.SetFromLine("30007", 0);
            string[] codes = SetSlots(30);
            Pulse("30044");

            // The 60 s limit leaves time for eight MOM checks, one after another.
            Assert.True(ServerFixture.WaitFor(() => Tag("30007") == "1", 60000));
            // Per-slot results land in 30114-30121, one tag per slot 0-7.
            for (int i = 0; i < 8; i++) Assert.Equal("1", Tag((30114 + i).ToString()));
            // the check result is the pass record's 合格标志, the pass type 1
            Assert.Equal("1|1", Scalar("SELECT CONCAT(合格标志, '|', 过站类型) FROM 测量数据发动机在线状态_电芯 WHERE 发动机号 = '" + codes[3] + "'"));
        }

        [Fact]
        public void Op030EmptySlotIsRefusedWith999()
        {
            PlcMemory.SetFromLine("30007", 0);
            string[] codes = SetSlots(30, empty: 2);
            Pulse("30044");

            Assert.True(ServerFixture.WaitFor(() => Tag("30007") == "1", 60000));
            // The empty slot 2 gives 999 in 30116 (30114 + 2), while slot 1's result in 30115
            // stays 1.
            Assert.Equal("999", Tag("30116"));
            Assert.Equal("1", Tag("30115"));
            // The refused slot is saved with an empty product number, and the latest such row
            // carries 999.
            Assert.Equal("999", Scalar("SELECT 合格标志 FROM 测量数据合格_电芯 WHERE 工位号 = 'OP030' AND 发动机号 = '' ORDER BY 序号 DESC LIMIT 1"));
        }

        [Fact]
        public void Op033RecordsEightCellsThenSavesAndChecksThem()
        {
            PlcMemory.SetFromLine("33066", 0);
            string[] codes = SetSlots(33);
            Pulse("33044");
            Assert.True(ServerFixture.WaitFor(() => Tag("33066") == "1", 10000));
            // All eight cells must be recorded with pass type 1.
            Assert.Equal("8", Scalar("SELECT COUNT(*) FROM 测量数据发动机在线状态_电芯 WHERE 过站类型 = 1 AND 发动机号 IN ('" + string.Join("','", codes) + "')"));

            // MesRead: the K value group is saved per cell and checked at the MOM (角度检测工位)
            PlcMemory.SetFromLine("33021", 1);
            PlcMemory.SetFromLine("33501", 1);
            PlcMemory.SetFromLine("33502", "3.25");
            // The done flag 33020 is cleared before the save is triggered on 33019.
            PlcMemory.SetFromLine("33020", 0);
            Pulse("33019");
            Assert.True(ServerFixture.WaitFor(() => Tag("33020") == "1", 60000));
            Assert.Equal("1", Tag("33303"));
            // The K value is saved against the last cell, codes[7], through the quality index.
            Assert.Equal("3.25", Scalar("SELECT d.TagValue FROM 测量数据合格 d JOIN 测量数据合格索引 i ON i.Id_tagCF = d.Id_tagCF WHERE i.EngineID = '" + codes[7] + "'"));
            for (int i = 0; i < 8; i++) Assert.Equal("1", Tag((33114 + i).ToString()));
        }

        [Fact]
        public void Op033MissingCellCodeRaisesError1004()
        {
            PlcMemory.SetFromLine("33300", 0);
            string[] codes = SetSlots(33, empty: 5);
            Pulse("33044");

            // One empty code out of eight gives error 1004.
            Assert.True(ServerFixture.WaitFor(() => Tag("33300") == "1004", 10000));
            // No cell is recorded, not even slot 0, which had a code, so the whole group is
            // refused.
            Assert.Equal("0", Scalar("SELECT COUNT(*) FROM 测量数据发动机在线状态_电芯 WHERE 发动机号 = '" + codes[0] + "'"));
        }

        /// <summary>OP036 (or OP037) has two bolts; the product comes by the terminal's twoWork.</summary>
        static string StartTightening(int station = 36)
        {
            string engineID = Id("T");
            // Example: station 36 gives "36066", "36009" and "36010".
            PlcMemory.SetFromLine(station + "066", 0);
            PlcMemory.SetFromLine(station + "009", 5);
            PlcMemory.SetFromLine(station + "010", engineID);
            MisDataFun.TransferInfToMES("WEB|twoWork|OP0" + station + "|1");
            // 66 = 1 and 77 = 1 mean the product is released at its first bolt.
            Assert.True(ServerFixture.WaitFor(() => Tag(station + "066") == "1" && Tag(station + "077") == "1", 10000));
            return engineID;
        }

        static void Tighten(string torqueOk, string angleOk)
        {
            PlcMemory.SetFromLine("36501", torqueOk);
            PlcMemory.SetFromLine("36502", "25.4");
            PlcMemory.SetFromLine("36505", angleOk);
            PlcMemory.SetFromLine("36506", "88");
            // The reply flag 36067 is cleared so the wait sees this result handled. The trigger is
            // then left low for the next call.
            PlcMemory.SetFromLine("36067", 0);
            Pulse("36059");
            Assert.True(ServerFixture.WaitFor(() => Tag("36067") == "1", 10000));
            PlcMemory.SetFromLine("36059", 0);
        }

        [Fact]
        public void Op036TighteningOkReleasesTheNextBolt()
        {
            string engineID = StartTightening();
            Tighten("1", "1");

            Assert.Equal("1|1", Scalar("SELECT CONCAT(MIN(合格标志), '|', MAX(合格标志)) FROM 测量数据合格_手动拧紧 WHERE EngineID = '" + engineID + "'"));
            // An OK result moves 77 and 88 on to 2, the next bolt.
            Assert.True(ServerFixture.WaitFor(() => Tag("36066") == "1" && Tag("36077") == "2" && Tag("36088") == "2", 10000));
        }

        [Fact]
        public void Op036TighteningNgHoldsTheNextBolt()
        {
            string engineID = StartTightening();
            Tighten("1", "0");

            // An NG result still saves both result rows, and the group's temporary record holds 2.
            Assert.Equal("2", Scalar("SELECT COUNT(*) FROM 测量数据合格_手动拧紧 WHERE EngineID = '" + engineID + "'"));
            Assert.Equal("2", Scalar("SELECT 合格标志 FROM 电子看板_工位机型_质量数据测量位置_临时表 WHERE 工位号 = 'OP036' AND 组号 = 1"));
            // The pause gives a wrong release time to show before 66 is checked to be 0 and 77 to
            // still be 1.
            System.Threading.Thread.Sleep(1000);
            Assert.Equal("0", Tag("36066"));
            Assert.Equal("1", Tag("36077"));
        }

        [Fact]
        public void Op037TorqueOnlyTighteningOkReleasesTheNextBolt()
        {
            // OP037's gun reports one result group (torque), no second one.
            StartTightening(37);

            // Only the torque group (37501/37502) is written, and one OK group is enough to move
            // on.
            PlcMemory.SetFromLine("37501", "1");
            PlcMemory.SetFromLine("37502", "25.4");
            PlcMemory.SetFromLine("37067", 0);
            Pulse("37059");
            Assert.True(ServerFixture.WaitFor(() => Tag("37067") == "1", 10000));
            PlcMemory.SetFromLine("37059", 0);

            Assert.Equal("1", Scalar("SELECT 合格标志 FROM 电子看板_工位机型_质量数据测量位置_临时表 WHERE 工位号 = 'OP037' AND 组号 = 1"));
            Assert.True(ServerFixture.WaitFor(() => Tag("37066") == "1" && Tag("37077") == "2", 10000));
        }

        [Fact]
        public void Op036WithoutProductFromThePlcIsRefused()
        {
            PlcMemory.SetFromLine("36034", 0);
            // An empty product tag makes twoWork raise the refusal flag 36034.
            PlcMemory.SetFromLine("36010", "");
            MisDataFun.TransferInfToMES("WEB|twoWork|OP036|1");

            Assert.True(ServerFixture.WaitFor(() => Tag("36034") == "1", 10000));
        }
    }
}
