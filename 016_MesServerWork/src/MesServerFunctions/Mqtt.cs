using System;
using System.Configuration;
using System.Diagnostics;

namespace MesWorkMqtt
{
    /// <summary>
    /// The program's MQTT connection. The broker is the first comma item of the MqttUrl setting
    /// ("host:port"); the connection is made on first use and made again after a loss.
    /// </summary>
    public class Mqtt
    {
        static readonly object locker = new object();
        static MqttClientStub.MqttClient client;

        static MqttClientStub.MqttClient Client()
        {
            lock (locker)
            {
                if (client == null)
                {
                    string[] broker = ConfigurationManager.AppSettings["MqttUrl"].Split(',')[0].Split(':');
                    client = new MqttClientStub.MqttClient(broker[0], broker.Length > 1 ? Convert.ToInt32(broker[1]) : 1883,
                        "MesServerWork-" + Process.GetCurrentProcess().Id + "-" + Guid.NewGuid().ToString("N").Substring(0, 8));
                    client.Connect();
                }
                return client;
            }
        }

        public static void Publish(string topic, string payload)
        {
            Client().Publish(topic, payload);
        }

        /// <summary>
        /// Hands every message on the topic (wildcards allowed) to the handler (topic, payload).
        /// </summary>
        public static void Subscribe(string topic, Action<string, string> handler)
        {
            MqttClientStub.MqttClient c = Client();
            c.MessageReceived += (t, p) =>
            {
                if (TopicMatches(topic, t))
                {
                    handler(t, p);
                }
            };
            c.Subscribe(topic);
        }

        static bool TopicMatches(string filter, string topic)
        {
            string[] f = filter.Split('/'), t = topic.Split('/');
            for (int i = 0; i < f.Length; i++)
            {
                if (f[i] == "#")
                {
                    return true;
                }
                if (i >= t.Length || (f[i] != "+" && f[i] != t[i]))
                {
                    return false;
                }
            }
            return f.Length == t.Length;
        }
    }
}

namespace MesServerFunctions
{
    /// <summary>
    /// The program's MQTT connection under the name 004 PrintTo uses.
    /// </summary>
    public class Mqtt : MesWorkMqtt.Mqtt
    {
    }
}
