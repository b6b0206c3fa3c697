// Minimal MQTT 3.1.1 client (no MQTT client for net48 is served); the broker is the real mosquitto.
// Stands in for an MQTT client library: CONNECT/CONNACK, PUBLISH (QoS 0 out; QoS 0/1/2 in),
// SUBSCRIBE/SUBACK, PINGREQ keepalive and DISCONNECT, written from the MQTT 3.1.1 specification.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace MqttClientStub
{
    public class MqttClient
    {
        /// <summary>
        /// The keep-alive is fixed at 60 seconds in this stub, whereas MQTT 3.1.1 lets a client
        /// send any value from 0 to 65535 in CONNECT.
        /// </summary>
        const int KeepAliveSeconds = 60;
        const int AckTimeoutMs = 10000;

        readonly string host, clientId;
        readonly int port;
        readonly object writeLock = new object(), connectLock = new object(), subscribeLock = new object();
        readonly List<string> subscriptions = new List<string>();
        readonly AutoResetEvent subAck = new AutoResetEvent(false);
        TcpClient tcp;
        NetworkStream stream;
        Timer pingTimer;
        volatile bool connected, closedByUser;
        int lastReceivedTick;
        int nextPacketId;
        int pendingSubId = -1;
        byte subAckCode;

        public event Action<string, string> MessageReceived;

        public MqttClient(string host, int port, string clientId)
        {
            this.host = host; this.port = port; this.clientId = clientId;
        }

        public bool IsConnected { get { return connected; } }

        public void Connect()
        {
            lock (connectLock)
            {
                if (connected) return;
                closedByUser = false;
                var t = new TcpClient { NoDelay = true };
                try
                {
                    t.Connect(host, port);
                    var s = t.GetStream();
                    var body = new MemoryStream();
                    WriteString(body, "MQTT");
                    body.WriteByte(4);                       // protocol level 3.1.1
                    // The connect flags carry only clean session, with no user name, password or
                    // will, so this stub cannot log in to a broker that requires credentials and
                    // never resumes an earlier session, although MQTT 3.1.1 allows both.
                    body.WriteByte(0x02);                    // clean session
                    body.WriteByte(KeepAliveSeconds >> 8); body.WriteByte(KeepAliveSeconds & 0xFF);
                    WriteString(body, clientId);
                    byte[] pkt = Packet(0x10, body.ToArray());
                    s.Write(pkt, 0, pkt.Length);

                    s.ReadTimeout = AckTimeoutMs;
                    byte type = ReadExactly(s, 1)[0];
                    byte[] ack = ReadExactly(s, ReadRemainingLength(s));
                    if (type != 0x20 || ack.Length < 2) throw new IOException("MQTT: expected CONNACK, got packet 0x" + type.ToString("X2"));
                    if (ack[1] != 0) throw new IOException("MQTT: connection refused, return code " + ack[1] + " (" + RefusalText(ack[1]) + ")");
                    s.ReadTimeout = Timeout.Infinite;

                    tcp = t; stream = s;
                    lastReceivedTick = Environment.TickCount;
                    connected = true;
                }
                catch
                {
                    t.Close();
                    throw;
                }
                var reader = new Thread(() => ReadLoop(t, stream)) { IsBackground = true, Name = "MQTT reader " + clientId };
                reader.Start();
                if (pingTimer != null) pingTimer.Dispose();
                pingTimer = new Timer(_ => Ping(t), null, KeepAliveSeconds * 500, KeepAliveSeconds * 500);
            }
        }

        public void Publish(string topic, string payload)
        {
            if (closedByUser) throw new InvalidOperationException("MQTT: client was disconnected");
            var body = new MemoryStream();
            WriteString(body, topic);
            byte[] data = Encoding.UTF8.GetBytes(payload ?? "");
            body.Write(data, 0, data.Length);
            // This stub publishes only at QoS 0 without retain, so no acknowledgement confirms
            // delivery, whereas MQTT 3.1.1 also lets a client publish at QoS 1 or 2 and set the
            // retain flag.
            byte[] pkt = Packet(0x30, body.ToArray());   // PUBLISH, QoS 0, no retain
            bool reconnected = false;
            if (!connected) { Reconnect(); reconnected = true; }
            try { Send(pkt); }
            catch (IOException)
            {
                if (reconnected) throw;
                Reconnect();
                Send(pkt);
            }
        }

        public void Subscribe(string topic)
        {
            lock (subscriptions) if (!subscriptions.Contains(topic)) subscriptions.Add(topic);
            SendSubscribe(topic);
        }

        public void Disconnect()
        {
            closedByUser = true;
            lock (connectLock)
            {
                if (pingTimer != null) { pingTimer.Dispose(); pingTimer = null; }
                if (connected) { try { Send(new byte[] { 0xE0, 0x00 }); } catch (IOException) { } }
                Drop(tcp);
            }
        }

        void Reconnect()
        {
            Connect();
            string[] topics;
            lock (subscriptions) topics = subscriptions.ToArray();
            foreach (var t in topics) SendSubscribe(t);   // clean session: subscriptions must be renewed
        }

        void SendSubscribe(string topic)
        {
            lock (subscribeLock)
            {
                ushort id = NextId();
                var body = new MemoryStream();
                body.WriteByte((byte)(id >> 8)); body.WriteByte((byte)id);
                WriteString(body, topic);
                // Every subscription here requests QoS 0, whereas MQTT 3.1.1 lets a subscriber
                // request up to QoS 2.
                body.WriteByte(0);                           // requested QoS 0
                subAck.Reset();
                pendingSubId = id;
                try
                {
                    Send(Packet(0x82, body.ToArray()));
                    if (!subAck.WaitOne(AckTimeoutMs)) throw new TimeoutException("MQTT: no SUBACK for " + topic);
                    if (!connected) throw new IOException("MQTT: connection lost while subscribing to " + topic);
                    if (subAckCode == 0x80) throw new IOException("MQTT: broker refused subscription to " + topic);
                }
                finally { pendingSubId = -1; }
            }
        }

        void ReadLoop(TcpClient t, NetworkStream s)
        {
            try
            {
                while (true)
                {
                    byte header = ReadExactly(s, 1)[0];
                    byte[] body = ReadExactly(s, ReadRemainingLength(s));
                    lastReceivedTick = Environment.TickCount;
                    switch (header >> 4)
                    {
                        case 3: OnPublish(header, body); break;
                        case 6: Send(new byte[] { 0x70, 2, body[0], body[1] }); break;   // PUBREL -> PUBCOMP
                        case 9:                                                            // SUBACK
                            if (((body[0] << 8) | body[1]) == pendingSubId)
                            {
                                subAckCode = body.Length > 2 ? body[2] : (byte)0x80;
                                subAck.Set();
                            }
                            break;
                        // 13 PINGRESP and anything else: nothing to do
                    }
                }
            }
            catch (Exception) { }
            finally
            {
                Drop(t);
                subAck.Set();    // wake a waiting Subscribe
            }
        }

        void OnPublish(byte header, byte[] body)
        {
            int qos = (header >> 1) & 3;
            int topicLen = (body[0] << 8) | body[1];
            string topic = Encoding.UTF8.GetString(body, 2, topicLen);
            int pos = 2 + topicLen;
            if (qos > 0)
            {
                byte hi = body[pos], lo = body[pos + 1];
                pos += 2;
                Send(new byte[] { (byte)(qos == 1 ? 0x40 : 0x50), 2, hi, lo });  // PUBACK or PUBREC
            }
            string payload = Encoding.UTF8.GetString(body, pos, body.Length - pos);
            var handler = MessageReceived;
            if (handler != null)
            {
                try { handler(topic, payload); }
                catch (Exception) { }   // a faulty handler must not kill the reader
            }
        }

        void Ping(TcpClient t)
        {
            if (!connected || t != tcp) return;
            if (unchecked(Environment.TickCount - lastReceivedTick) > KeepAliveSeconds * 1500) { Drop(t); return; }
            try { Send(new byte[] { 0xC0, 0x00 }); } catch (IOException) { }
        }

        void Send(byte[] pkt)
        {
            lock (writeLock)
            {
                var s = stream;
                var t = tcp;
                if (!connected || s == null) throw new IOException("MQTT: not connected");
                try { s.Write(pkt, 0, pkt.Length); }
                catch (Exception e) when (e is IOException || e is ObjectDisposedException || e is SocketException)
                {
                    Drop(t);
                    throw new IOException("MQTT: write failed: " + e.Message, e);
                }
            }
        }

        void Drop(TcpClient t)
        {
            if (t == null) return;
            if (t == tcp) connected = false;
            try { t.Close(); } catch (Exception) { }
        }

        ushort NextId()
        {
            int id = Interlocked.Increment(ref nextPacketId) & 0xFFFF;
            return (ushort)(id == 0 ? Interlocked.Increment(ref nextPacketId) & 0xFFFF : id);
        }

        // ---- wire helpers ----

        static byte[] Packet(byte header, byte[] body)
        {
            var ms = new MemoryStream(body.Length + 5);
            ms.WriteByte(header);
            int len = body.Length;
            if (len > 268435455) throw new ArgumentException("MQTT: packet too large");
            do
            {
                byte b = (byte)(len % 128);
                len /= 128;
                if (len > 0) b |= 0x80;
                ms.WriteByte(b);
            } while (len > 0);
            ms.Write(body, 0, body.Length);
            return ms.ToArray();
        }

        static int ReadRemainingLength(Stream s)
        {
            int value = 0, multiplier = 1;
            for (int i = 0; i < 4; i++)
            {
                byte b = ReadExactly(s, 1)[0];
                value += (b & 0x7F) * multiplier;
                if ((b & 0x80) == 0) return value;
                multiplier *= 128;
            }
            throw new IOException("MQTT: malformed remaining length");
        }

        static byte[] ReadExactly(Stream s, int count)
        {
            var buf = new byte[count];
            int got = 0;
            while (got < count)
            {
                int n = s.Read(buf, got, count - got);
                if (n <= 0) throw new IOException("MQTT: connection closed by broker");
                got += n;
            }
            return buf;
        }

        static void WriteString(Stream s, string text)
        {
            byte[] b = Encoding.UTF8.GetBytes(text);
            if (b.Length > 65535) throw new ArgumentException("MQTT: string too long");
            s.WriteByte((byte)(b.Length >> 8)); s.WriteByte((byte)b.Length);
            s.Write(b, 0, b.Length);
        }

        static string RefusalText(byte code)
        {
            switch (code)
            {
                case 1: return "unacceptable protocol version";
                case 2: return "identifier rejected";
                case 3: return "server unavailable";
                case 4: return "bad user name or password";
                case 5: return "not authorized";
                default: return "unknown";
            }
        }
    }
}
