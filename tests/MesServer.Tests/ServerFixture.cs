/*
 * Starts the server program once for every test class in the "Server" collection and supplies a
 * polling helper and an MQTT listener. The assembly attribute turns off parallel test runs, so
 * tests sharing the one process, its PLC tag memory and its database do not interleave.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using MesServerWork;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MesServer.Tests
{
    /// <summary>
    /// The program started once, as Main starts it, against the services scripts/setup.sh runs.
    /// </summary>
    public class ServerFixture
    {
        /// <summary>
        /// Static lock and flag make Program.Start run at most once, even if xUnit constructs the
        /// fixture more than once.
        /// </summary>
        static readonly object locker = new object();
        static bool started;

        public ServerFixture()
        {
            lock (locker)
            {
                if (!started)
                {
                    Program.Start();
                    started = true;
                }
            }
        }

        /// <summary>
        /// Waits until the condition holds or the time runs out.
        /// </summary>
        public static bool WaitFor(Func<bool> condition, int milliseconds = 5000)
        {
            // Polls every 50 ms until the deadline, then checks one last time, so a condition that
            // turns true during the final sleep still counts; the default 5000 ms allows about 100
            // checks.
            DateTime end = DateTime.Now.AddMilliseconds(milliseconds);
            while (DateTime.Now < end)
            {
                if (condition())
                {
                    return true;
                }
                Thread.Sleep(50);
            }
            return condition();
        }
    }

    /// <summary>
    /// Ties the fixture to the name used in [Collection("Server")], so xUnit shares one
    /// ServerFixture across those classes.
    /// </summary>
    [CollectionDefinition("Server")]
    public class ServerCollection : ICollectionFixture<ServerFixture>
    {
    }

    /// <summary>
    /// A terminal listening on the broker: collects what is published to the topic.
    /// </summary>
    public class Terminal : IDisposable
    {
        readonly MqttClientStub.MqttClient client;
        /// <summary>
        /// Filled from the client's message callback; every access, in the handler and in Received,
        /// locks this list.
        /// </summary>
        public readonly List<string> Messages = new List<string>();

        public Terminal(string topic)
        {
            // A client ID with a fresh GUID lets several terminals connect to the broker side by
            // side.
            client = new MqttClientStub.MqttClient("127.0.0.1", 1883, "test-" + Guid.NewGuid().ToString("N"));
            client.MessageReceived += (t, p) => { lock (Messages) Messages.Add(p); };
            client.Connect();
            client.Subscribe(topic);
        }

        public void Publish(string topic, string payload)
        {
            client.Publish(topic, payload);
        }

        public bool Received(Func<string, bool> match, int milliseconds = 5000)
        {
            // Scans the collected messages under the same lock on each poll, with the same timing
            // as WaitFor.
            return ServerFixture.WaitFor(() => { lock (Messages) return Messages.Exists(m => match(m)); }, milliseconds);
        }

        public void Dispose()
        {
            client.Disconnect();
        }
    }
}
