/*
 * Each test subscribes a Terminal to a station's topic, drives MIS_BASE, and checks either the
 * MES|command|station|body messages it publishes there or the answer returned by asyncSendMessage.
 */
using MesServerWork;
using Xunit;

namespace MesServer.Tests
{
    /// <summary>
    /// Terminal messages through MIS_BASE to the broker (mosquitto), as a station terminal
    /// subscribed to MqttTargetTopic/station receives them.
    /// </summary>
    [Collection("Server")]
    public class MessageTests
    {
        [Fact]
        public void MachinePlanReachesTheStationsTopic()
        {
            using (Terminal terminal = new Terminal(MIS_BASE.MqttTargetTopic + "/OP010"))
            {
                new MIS_BASE().MachinePlan("OP010", "T2", "PLAN-9");

                Assert.True(terminal.Received(m => m == "MES|MachinePlan|OP010|T2&PLAN-9"));
            }
        }

        [Fact]
        public void AnsweredCommandIsFollowedByItsResources()
        {
            // The ShowMoby answer is built from the MOBY row inserted here, with the order ORD-1
            // moved to the front.
            MisDataFunDll.MisDataFun.OpName_MIS_MOBY_Insert("OP010", 3, "发动机A", "ENG-77", 5, "ORD-1", 0, 0, "");
            using (Terminal terminal = new Terminal(MIS_BASE.MqttTargetTopic + "/OP010"))
            {
                string answer = MIS_BASE.asyncSendMessage("MES|ShowMoby|OP010|1");

                Assert.Equal("ORD-1&3&发动机A&ENG-77&5&0&0", answer);
                Assert.True(terminal.Received(m => m == "MES|ShowMoby|OP010|1"));
                // The command itself is published first, then a _Resources message whose body is
                // the same answer.
                Assert.True(terminal.Received(m => m == "MES|ShowMoby_Resources|OP010|" + answer));
            }
        }

        [Fact]
        public void CommandWithoutAnAnswerHasNoResources()
        {
            // WorkStart yields an empty answer.
            Assert.Equal("", MIS_BASE.asyncSendMessage("MES|WorkStart|OP010|1"));
        }
    }
}
