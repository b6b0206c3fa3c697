// Stand-in for the PLC and its driver library (a device): a tag memory keyed by TagID that raises a change event; not part of the MES program.
// Written from the callers (004 MesWorkPlc, Funtion, FuntionMesRead; plug-ins 002, 006-012; 016 Function).
// The host defines each tag from its database (PlcMemory.Define), the MES writes (PlcMemory.Write), the
// line - a test or a run - sets tags as the PLC would (PlcMemory.SetFromLine, or over TCP with
// PlcMemory.Listen). Every change of a value raises PlcMemory.TagChanged, which each PlcLinkForm
// forwards to its OPCTagData_TagDataOnChangeMIS.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace DeviceDriver_BasicData
{
    /// <summary>One tag: its description, its value and, in a change event, the value before.
    /// Public settable properties, so Newtonsoft.Json can (de)serialise it.</summary>
    public class CustomeEvetnArgs : EventArgs
    {
        public string TagID { get; set; }
        public string TagName { get; set; }
        public string OpName { get; set; }
        /// <summary>Tag type code (2 work start, 19 MES read, 44 type read over, ...).</summary>
        public int TagTypeCodeID { get; set; }
        public int TagTypeID { get; set; }
        public int TagType { get; set; }
        public int TagKey { get; set; }
        public int TagValueType { get; set; }
        public int TagQuality { get; set; }
        public int TagOrderBy { get; set; }
        public int TagItemOrderBy { get; set; }
        public int TagProperty { get; set; }
        public int IsGoodBad { get; set; }
        public string ShaftID { get; set; }
        public string ItemName { get; set; }
        public string Unit { get; set; }
        public string TagValueUp { get; set; }
        public string TagValueDown { get; set; }
        public string TagValeNormal { get; set; }
        /// <summary>The value (string, bool, number or array, as it was written).</summary>
        public object TagValue { get; set; }
        /// <summary>In a change event: the value before the change.</summary>
        public object TagValueBefore { get; set; }
        /// <summary>In a change event: how long the value before was held.</summary>
        public TimeSpan TagKeepTime { get; set; }

        /// <summary>A shallow copy (the value object itself is shared).</summary>
        public CustomeEvetnArgs Copy() => (CustomeEvetnArgs)MemberwiseClone();
    }

    /// <summary>The link state; a PlcLinkForm gets Connected=true once, when it is created.</summary>
    public class PlcStateEvetnArgs : EventArgs
    {
        public bool Connected { get; set; }
        public string Message { get; set; }
    }

    /// <summary>The PLC's tag memory, keyed by TagID. Thread-safe. Change events are raised on the
    /// thread that made the change, after the memory lock is released, one subscriber at a time;
    /// an exception from a subscriber is written to stderr and does not reach the writer.</summary>
    public static class PlcMemory
    {
        sealed class Slot { public CustomeEvetnArgs Tag; public DateTime Since; }

        static readonly object gate = new object();
        static readonly Dictionary<string, Slot> tags = new Dictionary<string, Slot>(StringComparer.Ordinal);
        static readonly List<TcpListener> listeners = new List<TcpListener>();

        /// <summary>Raised for every change of a tag's value, whoever made it (the MES or the line),
        /// as a real driver reports every changed tag it polls. The argument is a fresh copy: the
        /// description plus TagValue (new), TagValueBefore (old) and TagKeepTime. sender is null.</summary>
        public static event EventHandler<CustomeEvetnArgs> TagChanged;

        /// <summary>Registers a tag with tag.TagValue as its initial value. Defining a known TagID again
        /// replaces the description and keeps the current value. Raises no event.</summary>
        public static void Define(CustomeEvetnArgs tag)
        {
            if (tag == null) throw new ArgumentNullException(nameof(tag));
            if (string.IsNullOrEmpty(tag.TagID)) throw new ArgumentException("TagID is empty", nameof(tag));
            var copy = tag.Copy();
            copy.TagValueBefore = null;
            copy.TagKeepTime = TimeSpan.Zero;
            lock (gate)
            {
                if (tags.TryGetValue(tag.TagID, out var slot)) { copy.TagValue = slot.Tag.TagValue; slot.Tag = copy; }
                else tags[tag.TagID] = new Slot { Tag = copy, Since = DateTime.UtcNow };
            }
        }

        /// <summary>Forgets every tag (for tests).</summary>
        public static void Clear() { lock (gate) tags.Clear(); }

        public static bool Exists(string tagID) { lock (gate) return tagID != null && tags.ContainsKey(tagID); }

        /// <summary>The current value; null for an unknown TagID (no exception).</summary>
        public static object Read(string tagID)
        {
            lock (gate) return tagID != null && tags.TryGetValue(tagID, out var slot) ? slot.Tag.TagValue : null;
        }

        /// <summary>A copy of one tag with its value; null for an unknown TagID.</summary>
        public static CustomeEvetnArgs Get(string tagID)
        {
            lock (gate) return tagID != null && tags.TryGetValue(tagID, out var slot) ? slot.Tag.Copy() : null;
        }

        /// <summary>Snapshot of a station's tags (copies with their values), ordered by TagID;
        /// opName null gives every tag.</summary>
        public static IEnumerable<CustomeEvetnArgs> Tags(string opName)
        {
            lock (gate)
                return tags.Values.Where(s => opName == null || s.Tag.OpName == opName)
                    .Select(s => s.Tag.Copy()).OrderBy(t => t.TagID, StringComparer.Ordinal).ToList();
        }

        /// <summary>The MES writing a tag. The value is stored as given. If its text (see Text) differs
        /// from the old value's text, TagChanged is raised. False (and nothing stored) for an unknown
        /// TagID.</summary>
        public static bool Write(string tagID, object value) => Set(tagID, value);

        /// <summary>The line setting a tag as the PLC would; same rules as Write.</summary>
        public static bool SetFromLine(string tagID, object value) => Set(tagID, value);

        static bool Set(string tagID, object value)
        {
            CustomeEvetnArgs change;
            lock (gate)
            {
                if (tagID == null || !tags.TryGetValue(tagID, out var slot)) return false;
                object before = slot.Tag.TagValue;
                slot.Tag.TagValue = value;
                if (Text(before) == Text(value)) return true;
                DateTime now = DateTime.UtcNow;
                change = slot.Tag.Copy();
                change.TagValueBefore = before;
                change.TagKeepTime = now - slot.Since;
                slot.Since = now;
            }
            Raise(change);
            return true;
        }

        static void Raise(CustomeEvetnArgs change)
        {
            var handlers = TagChanged;
            if (handlers == null) return;
            foreach (EventHandler<CustomeEvetnArgs> h in handlers.GetInvocationList())
            {
                try { h(null, change.Copy()); }
                catch (Exception ex) { Console.Error.WriteLine("PlcStub: TagChanged handler for " + change.TagID + " threw: " + ex); }
            }
        }

        /// <summary>A value as text, used to compare values and on the wire: null gives "", a bool
        /// "True"/"False", a number its invariant form, an array or list its items joined by ",".</summary>
        public static string Text(object value)
        {
            if (value == null) return "";
            if (value is string s) return s;
            if (value is IEnumerable items) return string.Join(",", items.Cast<object>().Select(Text));
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        /// <summary>Starts a TCP listener on 127.0.0.1:port (0 picks a free port) and returns the port.
        /// Text lines, UTF-8: "SET tagID value" (value = rest of the line, stored as a string) answers
        /// "OK" or "ERR unknown tag"; "GET tagID" answers the value's text or "ERR unknown tag";
        /// "LIST opName" answers "tagID=value" lines then a blank line.</summary>
        public static int Listen(int port)
        {
            var listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            lock (listeners) listeners.Add(listener);
            new Thread(() => AcceptLoop(listener)) { IsBackground = true, Name = "PlcStub listener" }.Start();
            return ((IPEndPoint)listener.LocalEndpoint).Port;
        }

        /// <summary>Stops every listener started by Listen (open connections end on their own).</summary>
        public static void StopListening()
        {
            lock (listeners) { foreach (var l in listeners) l.Stop(); listeners.Clear(); }
        }

        static void AcceptLoop(TcpListener listener)
        {
            while (true)
            {
                TcpClient client;
                try { client = listener.AcceptTcpClient(); }
                catch (Exception) { return; } // stopped
                new Thread(() => Serve(client)) { IsBackground = true, Name = "PlcStub client" }.Start();
            }
        }

        static void Serve(TcpClient client)
        {
            using (client)
            try
            {
                var stream = client.GetStream();
                var utf8 = new UTF8Encoding(false);
                var reader = new StreamReader(stream, utf8);
                var writer = new StreamWriter(stream, utf8) { NewLine = "\n", AutoFlush = true };
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    line = line.TrimEnd('\r');
                    if (line.Trim().Length == 0) continue;
                    writer.Write(Command(line));
                }
            }
            catch (IOException) { }
            catch (ObjectDisposedException) { }
        }

        /// <summary>Answers one protocol line (the answer ends with "\n").</summary>
        public static string Command(string line)
        {
            string trimmed = line.TrimStart();
            int sp = trimmed.IndexOf(' ');
            string verb = (sp < 0 ? trimmed : trimmed.Substring(0, sp)).ToUpperInvariant();
            string rest = sp < 0 ? "" : trimmed.Substring(sp + 1);
            int sp2 = rest.IndexOf(' ');
            string arg = (sp2 < 0 ? rest : rest.Substring(0, sp2)).Trim();
            switch (verb)
            {
                case "SET":
                    return SetFromLine(arg, sp2 < 0 ? "" : rest.Substring(sp2 + 1)) ? "OK\n" : "ERR unknown tag\n";
                case "GET":
                    return Exists(arg) ? Text(Read(arg)) + "\n" : "ERR unknown tag\n";
                case "LIST":
                    var sb = new StringBuilder();
                    foreach (var t in Tags(rest.Trim())) sb.Append(t.TagID).Append('=').Append(Text(t.TagValue)).Append('\n');
                    return sb.Append('\n').ToString();
                default:
                    return "ERR unknown command\n";
            }
        }
    }
}

namespace MesWork
{
    using System.Windows.Forms;
    using DeviceDriver_BasicData;

    /// <summary>The driver's link form. Creating one subscribes it to PlcMemory.TagChanged, so each
    /// change calls OPCTagData_TagDataOnChangeMIS (on the thread that made the change, no message loop
    /// needed), and calls PlcStateEvent once with Connected=true (from the constructor). Dispose, or
    /// Close on a shown form, or Unlink, unsubscribes.</summary>
    public class PlcLinkForm : Form
    {
        readonly EventHandler<CustomeEvetnArgs> onChange;
        int linked;

        public PlcLinkForm()
        {
            onChange = (s, e) => OPCTagData_TagDataOnChangeMIS(this, e);
            PlcMemory.TagChanged += onChange;
            linked = 1;
            PlcStateEvent(this, new PlcStateEvetnArgs { Connected = true, Message = "linked to PlcMemory" });
        }

        /// <summary>A tag's value changed. The base does nothing.</summary>
        public virtual void OPCTagData_TagDataOnChangeMIS(object sender, CustomeEvetnArgs e) { }

        /// <summary>The link state changed. The base does nothing.</summary>
        public virtual void PlcStateEvent(object sender, PlcStateEvetnArgs eState) { }

        /// <summary>Stops the change calls; safe to call more than once.</summary>
        public void Unlink()
        {
            if (Interlocked.Exchange(ref linked, 0) == 1) PlcMemory.TagChanged -= onChange;
        }

        protected override void Dispose(bool disposing)
        {
            Unlink();
            base.Dispose(disposing);
        }
    }
}
