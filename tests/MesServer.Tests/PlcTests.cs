/*
 * Tests MIS_BASE's PLC helpers against tag memory set through PlcMemory. A flag written by station
 * name reads back both by name and by raw tag ID. A value set as the line sets it reads back by
 * type code and reaches the change listener. An unknown type reads as "-1", the group read returns
 * product and quality tags without the flag, and a web submit raises the flag. All tests share one
 * server through the "Server" collection, so station flags persist between tests and each test
 * first sets the flags it depends on.
 */
using System.Collections.Generic;
using System.Linq;
using DeviceDriver_BasicData;
using MesDataFunction;
using MesServerWork;
using Xunit;

namespace MesServer.Tests
{
    /// <summary>
    /// MIS_BASE's PLC helpers over the PLC layer (DtWebApi) and the PLC stand-in; the demo line's
    /// station OP010 has tag 10000 + type code of every signal type.
    /// </summary>
    [Collection("Server")]
    public class PlcTests
    {
        [Fact]
        public void WrittenFlagIsReadBackByNameAndByTagID()
        {
            MIS_BASE.Write_FixAllow("OP010", true);
            MIS_BASE.Read_FixAllow("OP010", out bool fixAllow);
            // Tag 10066 is OP010's 10000 plus type code 66, so a raw read must see the flag just
            // written by name, with true read back as "1".
            MIS_BASE.Read_TagID("10066", out object byTagID);
            Assert.True(fixAllow);
            Assert.Equal("1", byTagID.ToString());

            // Writing false shows the read follows the latest write, and it leaves the flag
            // cleared for later tests.
            MIS_BASE.Write_FixAllow("OP010", false);
            MIS_BASE.Read_FixAllow("OP010", out fixAllow);
            Assert.False(fixAllow);
        }

        [Fact]
        public void TagSetByTheLineIsReadByTypeAndReachesTheListener()
        {
            var changes = new List<CustomeEvetnArgs>();
            // The listener is one shared static delegate, so the old handler is saved here and
            // restored in finally, even when an assert fails.
            System.Action<CustomeEvetnArgs> previous = MesWorkPlc.D_OPCTagData_TagDataOnChangeMIS;
            // The handler can run while WaitFor polls the list, so both sides lock the same list.
            MesWorkPlc.D_OPCTagData_TagDataOnChangeMIS = e => { lock (changes) changes.Add(e); };
            try
            {
                // 10009 is 10000 + 9, the tag that Read_TagTypeID(9, "OP010") resolves to.
                PlcMemory.SetFromLine("10009", "7");

                MIS_BASE.Read_TagTypeID(9, "OP010", out string engineTypeID);
                Assert.Equal("7", engineTypeID);
                Assert.True(ServerFixture.WaitFor(() => { lock (changes) return changes.Any(c => c.TagID == "10009" && c.TagValue.ToString() == "7" && c.OpName == "OP010" && c.TagTypeCodeID == 9); }));
            }
            finally
            {
                MesWorkPlc.D_OPCTagData_TagDataOnChangeMIS = previous;
            }
        }

        [Fact]
        public void UnknownSignalReadsAsMinusOne()
        {
            // No OP010 signal has type 999, and the read gives the "-1" marker instead of failing.
            MIS_BASE.Read_TagTypeID(999, "OP010", out string value);
            Assert.Equal("-1", value);
        }

        [Fact]
        public void GroupDataHoldsTheStationsQualityTagsWithTheirValues()
        {
            PlcMemory.SetFromLine("10501", "80.02");
            PlcMemory.SetFromLine("10010", "ENG-1");

            var group = DtWebApi.OpcDemo.ReadPLC_GroupData("OP010");

            Assert.Equal("80.02", group.Single(g => g.TagID == "10501").TF.TagValue.ToString());
            Assert.Equal(101, group.Single(g => g.TagID == "10502").TF.TagTypeCodeID);
            Assert.Equal("ENG-1", group.Single(g => g.TagID == "10010").TF.TagValue.ToString());
            // Tag 10066 (type 66, the FixAllow flag) is not part of the group.
            Assert.DoesNotContain(group, g => g.TagID == "10066");
        }

        [Fact]
        public void WebSubmitFixAllowRaisesTheFlag()
        {
            MIS_BASE.Write_FixAllow("OP010", false);
            // WebSubmit takes a "name|value" pair in TagValue, so "FixAllow|1" sets the flag that
            // was cleared just before.
            MIS_BASE.WebSubmit(new CustomeEvetnArgs { OpName = "OP010", TagValue = "FixAllow|1" });
            MIS_BASE.Read_FixAllow("OP010", out bool fixAllow);
            Assert.True(fixAllow);
        }
    }
}
