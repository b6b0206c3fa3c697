/*
 * Drives plug-ins 010, 011 and 012 by raising PLC signals through PlcMemory and sending terminal
 * messages through TransferInfToMES. Results are checked in tags, terminal or printer messages and
 * row counts. For OP044, Op044Product runs the serial request, the check-in and the material scan
 * in that order, and only then does Tighten report bolt results. Terminal message lists are
 * cleared between steps, so each assert sees only messages from the step under test. The last
 * group of tests needs MOM interface rows from the database script.
 */
using System;
using System.Data;
using DataLinkMesWork1;
using DeviceDriver_BasicData;
using MesServerWork;
using MisDataFunDll;
using Xunit;

namespace MesServer.Tests
{
    /// <summary>
    /// Plug-ins 010 (OP041, static station), 011 (OP044, manual tightening) and 012 (OP047, repair
    /// offline/online), reached as the program reaches them: PLC changes by the line and terminal
    /// messages through MisDataFun.TransferInfToMES.
    /// </summary>
    [Collection("Server")]
    public class Plugin010012Tests
    {
        /// <summary>
        /// Reads a tag as text through PlcMemory.Text.
        /// </summary>
        static string Tag(int tagID) => PlcMemory.Text(PlcMemory.Read(tagID.ToString()));

        /// <summary>
        /// Polls until the tag equals the value, 5 s by default, and gives false on timeout.
        /// </summary>
        static bool TagIs(int tagID, string value, int ms = 5000) => ServerFixture.WaitFor(() => Tag(tagID) == value, ms);

        /// <summary>A PLC signal raised by the line: dropped first, so the change reaches the plug-in.</summary>
        static void Raise(int tagID)
        {
            PlcMemory.SetFromLine(tagID.ToString(), "0");
            System.Threading.Thread.Sleep(300);
            PlcMemory.SetFromLine(tagID.ToString(), "1");
        }

        /// <summary>
        /// A prefix plus 8 hex characters, new on every call.
        /// </summary>
        static string Id(string prefix) => prefix + Guid.NewGuid().ToString("N").Substring(0, 8);

        static int Rows(string table, string column, string value)
        {
            DataAccess.ExecuteDataTable("SELECT COUNT(*) AS n FROM [" + table + "] WHERE [" + column + "] = '" + value + "'", out DataTable dt);
            // The count is read through the alias n.
            return Convert.ToInt32(dt.Rows[0]["n"]);
        }

        [Fact]
        public void Static010_BoxCodeGivesThePackCode()
        {
            PlcMemory.SetFromLine("41010", "BOX-041-01");
            Raise(41064);
            // The box code in 41010 with a rise on 41064 should give the pack code in 41074 and
            // set 41031.
            Assert.True(TagIs(41074, "PACK-041-01"));
            Assert.True(TagIs(41031, "1"));
        }

        [Fact]
        public void Static010_CheckInRefusesWhenNoPartCodeIsRead()
        {
            // FixAllow is preset true so that "0" afterwards shows the refused check-in cleared
            // it.
            MIS_BASE.Write_FixAllow("OP041", true);
            PlcMemory.SetFromLine("41203", "");
            PlcMemory.SetFromLine("41204", "");
            Raise(41044);
            Assert.True(TagIs(41034, "1"));
            Assert.Equal("0", Tag(41066));
        }

        [Fact]
        public void Static010_Code62ReportsPosition1Blocked()
        {
            // Both flags are cleared, so 41301 comes only from the code-62 request.
            MIS_BASE.Write_NotAllowWork("OP041", false);
            MIS_BASE.Write_FixAllow("OP041", false);
            PlcMemory.SetFromLine("41203", "BLOCK-041-01");
            Raise(41062);
            Assert.True(TagIs(41301, "1"));
            Assert.Equal("0", Tag(41066));
        }

        [Fact]
        public void Static010_PalletGoFinishesTheStation()
        {
            MIS_BASE.Write_MesWorkFinish("OP041", false);
            MisDataFun.TransferInfToMES("WEB|PalletGO|OP041|1");
            Assert.True(TagIs(41303, "1"));
        }

        /// <summary>A product at OP044 as the line brings it: serial from the MOM, check-in, its material
        /// scanned; the tightening is released (FixAllow).</summary>
        static string Op044Product(Terminal terminal)
        {
            // The old serial is remembered so that a new one from the MOM can be told apart from
            // it.
            string before = Tag(44074);
            Raise(44043);
            Assert.True(ServerFixture.WaitFor(() => Tag(44005) == "1" && Tag(44074) != before, 30000));
            string serial = Tag(44074);
            Assert.StartsWith("MOM", serial);

            // The type 73 and 75 values are copied to types 9 and 11, and the serial to type 10,
            // as the line does for check-in.
            PlcMemory.SetFromLine("44009", Tag(44073));
            PlcMemory.SetFromLine("44010", serial);
            PlcMemory.SetFromLine("44011", Tag(44075));
            MIS_BASE.Write_FixAllow("OP044", false);
            // Messages are cleared so the Notice awaited next comes from this check-in.
            lock (terminal.Messages) terminal.Messages.Clear();
            Raise(44044);
            Assert.True(terminal.Received(m => m == "MES|Notice|OP044|1", 30000));
            // After the check-in the station stays locked until the material is scanned.
            Assert.Equal("0", Tag(44066));

            MisDataFun.TransferInfToMES("BarCode|T|OP044|M44-" + serial);
            Assert.True(TagIs(44066, "1", 30000));
            Assert.True(terminal.Received(m => m == "MES|MaterialList|OP044|1"));
            Assert.True(terminal.Received(m => m == "MES|FixAllowGuid|OP044|1&1"));
            // Cleared again, so the tightening asserts see only messages from the tightening.
            lock (terminal.Messages) terminal.Messages.Clear();
            return serial;
        }

        static void Tighten(string result)
        {
            // Both groups get the same result; the tests use "1" for OK and "2" for NG.
            PlcMemory.SetFromLine("44501", result);
            PlcMemory.SetFromLine("44502", "10.5");
            PlcMemory.SetFromLine("44505", result);
            PlcMemory.SetFromLine("44506", "45");
            Raise(44059);
        }

        [Fact]
        public void Tighten011_FirstBoltOfEachProductIsItsFirstGroupAndOkHandsOutTheNext()
        {
            using (Terminal terminal = new Terminal(MIS_BASE.MqttTargetTopic + "/OP044"))
            using (Terminal printer = new Terminal("MesPrint"))
            {
                // Two products in a row: the reply for each one's first bolt must be "1&1", which
                // shows the bolt count starts over per product.
                for (int product = 0; product < 2; product++)
                {
                    string serial = Op044Product(terminal);
                    // The check-in also sends a label holding the serial to the printer.
                    Assert.True(printer.Received(m => m.Contains(serial)));
                    Tighten("1");
                    Assert.True(terminal.Received(m => m == "MES|ShowTimelyQuality_Tight|OP044|1&1"));
                    Assert.True(terminal.Received(m => m == "MES|FixAllowGuid|OP044|2&2"));
                    Assert.True(TagIs(44077, "2"));
                    Assert.True(TagIs(44066, "1"));
                    // Each product gets two tightening rows.
                    Assert.Equal(2, Rows("测量数据合格_手动拧紧", "EngineID", serial));
                }
            }
        }

        [Fact]
        public void Tighten011_NgStepHoldsTheStation()
        {
            using (Terminal terminal = new Terminal(MIS_BASE.MqttTargetTopic + "/OP044"))
            {
                Op044Product(terminal);
                Tighten("2");
                // "1&2" reports an NG for group 1.
                Assert.True(terminal.Received(m => m == "MES|ShowTimelyQuality_Tight|OP044|1&2"));
                Assert.True(TagIs(44067, "1"));
                // No next-bolt release may arrive within 1.5 s.
                Assert.False(terminal.Received(m => m.StartsWith("MES|FixAllowGuid|OP044|"), 1500));
            }
            Assert.Equal("0", Tag(44066));
            // The shaft position stays at step 2 with its NG set.
            MisDataFun.MesServer_ShaftPosition_Select_FinishResult("OP044", out int step, out int bolt, out int property, out bool finished, out bool ng);
            Assert.Equal(2, step);
            Assert.True(ng);
        }

        [Fact]
        public void Repair012_ProductGoesOffLine()
        {
            string engineID = Id("R47-");
            PlcMemory.SetFromLine("47009", "3");
            PlcMemory.SetFromLine("47010", engineID);
            // The finish flag is cleared so that 47303 comes from this offline request.
            MIS_BASE.Write_MesWorkFinish("OP047", false);
            Raise(47044);
            Assert.True(TagIs(47303, "1"));
            // The product goes into the repair monitoring table.
            Assert.Equal(1, Rows("测量数据工位_监控系统_返修_MOBY", "发动机号", engineID));
        }

        [Fact]
        public void Repair012_OffLineRefusesAnEmptyProduct()
        {
            PlcMemory.SetFromLine("47009", "3");
            PlcMemory.SetFromLine("47010", "");
            // The finish flag is preset true so that "0" shows the refusal cleared it.
            MIS_BASE.Write_MesWorkFinish("OP047", true);
            Raise(47044);
            Assert.True(TagIs(47034, "1"));
            Assert.True(TagIs(47303, "0"));
        }

        [Fact]
        public void Repair012_ProductComesBackOnLine()
        {
            string vin = Id("R47-");
            // 47028 is cleared so that the online request can be seen setting it.
            PlcMemory.SetFromLine("47028", "0");
            using (Terminal pad = new Terminal(MIS_BASE.MqttTargetTopic + "/RepairUplinePAD"))
            {
                // The payload is caret-separated: target station, VIN, order, model and a final 1.
                MisDataFun.TransferInfToMES("WEB|RepairUplineMES|OP047|OP044^" + vin + "^DEMO-ORDER-01^PACK-DEMO^1");
                Assert.True(pad.Received(m => m == "MES|RepairUplineMES|OP047|" + vin));
            }
            Assert.Equal(vin, Tag(47074));
            // 47074 gets the VIN, 47118 the station part of "OP044", and 47028 goes to 1.
            Assert.Equal("044", Tag(47118));
            Assert.Equal("1", Tag(47028));
        }
    
        // MOM paths: need the MOM interface rows of db/40_mom.sql.

        [Fact]
        public void Static010_BothPartsCheckInAndOut()
        {
            string part1 = Id("P41A-"), part2 = Id("P41B-");
            PlcMemory.SetFromLine("41203", part1);
            PlcMemory.SetFromLine("41204", part2);
            MIS_BASE.Write_FixAllow("OP041", false);
            Raise(41044);
            Assert.True(TagIs(41066, "1", 30000));
            // The check-in records the second part code too.
            Assert.Equal(1, Rows("测量数据工位_监控系统_MOBY_静置工位", "发动机号", part2));

            // The check-out reads the part codes from 41205/41206, and 41018, 41202 and the finish
            // flag are cleared so the awaited tags come from this save.
            PlcMemory.SetFromLine("41205", part1);
            PlcMemory.SetFromLine("41206", part2);
            PlcMemory.SetFromLine("41018", "0");
            PlcMemory.SetFromLine("41202", "0");
            MIS_BASE.Write_MesWorkFinish("OP041", false);
            Raise(41019);
            Assert.True(TagIs(41303, "1", 30000));
            Assert.True(TagIs(41020, "1"));
            // After check-out, part 1 has an online-status row.
            Assert.Equal(1, Rows("测量数据发动机在线状态", "发动机号", part1));
        }

        [Fact]
        public void Station011_ScanRefusedWithoutProduct()
        {
            // Type 44 is low, so there is no product at OP044 and the scan is answered with a
            // Notice while FixAllow stays off.
            PlcMemory.SetFromLine("44044", "0");
            MIS_BASE.Write_FixAllow("OP044", false);
            using (Terminal terminal = new Terminal(MIS_BASE.MqttTargetTopic + "/OP044"))
            {
                MisDataFun.TransferInfToMES("BarCode|T|OP044|M44-X");
                Assert.True(terminal.Received(m => m == "MES|Notice|OP044|1"));
            }
            Assert.Equal("0", Tag(44066));
        }
    }
}
