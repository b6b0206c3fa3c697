// Stand-in for the MOM SOAP server (a server that commands the line); not part of the MES program.
//
// Answers the SOAP 1.1 operations that 004_MesDataFunction/src/MisDataSaveDate/ND_Api.cs posts. Any URL
// path is accepted (it comes from the database's interface table); the operation is the element inside
// soapenv:Body, checked against its namespace. Each reply is computed from the request and the per-SFC
// state kept in memory (lost on restart). A reply is
//   soapenv:Envelope/soapenv:Body/ns2:<operation>Response/return/{extra elements..., code, message}
// with `return` and everything under it unqualified. code and message come last because ND_Api.cmdApi
// keeps the last `code`/`message` it meets in document order.
// Codes: 0 ok, 1 a required field is empty or invalid, 2 SFC already completed at this operation,
// 3 SFC not checked in, 4 unknown SFC, 5 inventory already assembled to another SFC, 13921 quality NG.
// An unknown operation or an unreadable body gets an HTTP 500 SOAP fault.
// Usage: dotnet run --project stubs/Mom -- [--port 18090]   (listens on 127.0.0.1 only)
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Xml.Linq;

int port = 18090;
for (int i = 0; i + 1 < args.Length; i++) if (args[i] == "--port") port = int.Parse(args[i + 1]);
var mom = new Mom();
var listener = new TcpListener(IPAddress.Loopback, port);
listener.Start();
Console.WriteLine($"MOM stand-in listening on http://127.0.0.1:{port}/ (any path)");
while (true)
{
    var client = listener.AcceptTcpClient();
    _ = Task.Run(() => mom.Serve(client));
}

class Sfc
{
    public string Operation = "", Resource = "";
    public bool Released, Active, Collected, Ng;
    public HashSet<string> Done = new();                 // operations where the SFC was completed
    public string Data = "";                             // last collected data, name=value;...
    public List<string> Materials = new();               // assembled inventory ids with their data fields
    // SAP ME style status numbers: 401 new (released, never checked in), 402 in queue (completed at
    // its last operation), 403 active (checked in, not completed).
    public string Status => Active ? "403" : Done.Count > 0 ? "402" : "401";
}

record Reply(string Code, string Message, string Key, XElement[] Extra);

class Mom
{
    static readonly XNamespace Soap = "http://schemas.xmlsoap.org/soap/envelope/";
    readonly Dictionary<string, Sfc> sfcs = new();
    readonly Dictionary<string, HashSet<string>> assembledTo = new();   // inventory id -> SFCs
    readonly Dictionary<string, List<string>> inspections = new();     // resource -> first-article data sets
    readonly Dictionary<string, (string Ns, Func<XElement, Reply> Run)> ops;
    int counter;

    public Mom()
    {
        const string mi = "machineintegration", m = "machine";
        ops = new()
        {
            ["miReleaseSfcWithActivity"] = (mi, Release),
            ["sfcStart"] = (m, r => CheckIn(r, F(r, "sfcArray"))),
            ["miFindCustomAndSfcData"] = (mi, r => CheckIn(r, F(r, "sfc"))),
            ["miCheckSFCStatusEx"] = (mi, r => With(F(r, "sfc"), false, s => Where(r) != "" && s.Done.Contains(Where(r))
                ? Fail("2", F(r, "sfc"), $"SFC already completed at {Where(r)}", State(s))
                : Ok(F(r, "sfc"), $"SFC status {s.Status} at {s.Operation}", State(s)))),
            ["getSfcStatusAndOperation"] = ("GetSfcStatusAndOperation",
                r => With(F(r, "barcode"), false, s => Ok(F(r, "barcode"), $"SFC status {s.Status} at {s.Operation}", State(s)))),
            ["dataCollectForSfcEx"] = (m, Collect),
            ["dataCollectForModuleTest"] = (m, Collect),
            ["sfcComplete"] = (m, r => With(F(r, "sfcArray"), true, s =>
            {
                Finish(s, r);
                return Ok(F(r, "sfcArray"), $"SFC completed at {s.Operation}", State(s));
            })),
            ["miAssmebleAndCollectDataForSfc"] = (mi, Assemble),
            ["miCheckBOMInventory"] = (mi, r => CheckInventory(F(r, "sfc"), r.Elements("inventoryDataArray").Select(d => F(d, "inventory")).ToList())),
            ["miCheckInventoryAttributes"] = (mi, r => CheckInventory(F(r, "sfc"), r.Elements("inventoryArray").Select(e => e.Value.Trim()).ToList())),
            ["cellCustomDCCheck"] = ("customcelldc", KCheck),
            ["getAllLabelContents"] = ("miGetAllLabelContentsBySfc", Label),
            ["dataCollectForResourceInspectTask"] = ("datacollectforresourceinspect", Inspect),
        };
    }

    // One HTTP/1.1 exchange on a fresh connection: request line and headers, Content-Length body, one
    // reply, then the connection is closed.
    public void Serve(TcpClient client)
    {
        try
        {
            using (client)
            using (var net = client.GetStream())
            {
                net.ReadTimeout = 30000;
                var head = new MemoryStream();
                int b, matched = 0;
                while (matched < 4 && (b = net.ReadByte()) >= 0)
                {
                    head.WriteByte((byte)b);
                    matched = b == "\r\n\r\n"[matched] ? matched + 1 : b == '\r' ? 1 : 0;
                }
                var lines = Encoding.ASCII.GetString(head.ToArray()).Split("\r\n");
                var headers = lines.Skip(1).Where(l => l.Contains(':'))
                    .ToDictionary(l => l[..l.IndexOf(':')].Trim(), l => l[(l.IndexOf(':') + 1)..].Trim(), StringComparer.OrdinalIgnoreCase);
                if (headers.TryGetValue("Expect", out var expect) && expect.Equals("100-continue", StringComparison.OrdinalIgnoreCase))
                    net.Write(Encoding.ASCII.GetBytes("HTTP/1.1 100 Continue\r\n\r\n"));
                var body = new byte[Math.Min(headers.TryGetValue("Content-Length", out var cl) && int.TryParse(cl, out var n) ? n : 0, 1 << 24)];
                net.ReadExactly(body);
                var (status, xml, log) = Answer(Encoding.UTF8.GetString(body));
                var bytes = Encoding.UTF8.GetBytes(xml);
                net.Write(Encoding.ASCII.GetBytes($"HTTP/1.1 {status} {(status == 200 ? "OK" : "Internal Server Error")}\r\n" +
                    $"Content-Type: text/xml; charset=utf-8\r\nContent-Length: {bytes.Length}\r\nConnection: close\r\n\r\n"));
                net.Write(bytes);
                Console.WriteLine($"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} {lines[0]} {log}");
            }
        }
        catch (Exception ex) { Console.WriteLine($"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} connection error: {ex.Message}"); }
    }

    (int Status, string Xml, string Log) Answer(string body)
    {
        string op = "?";
        try
        {
            var call = XDocument.Parse(body).Root?.Element(Soap + "Body")?.Elements().FirstOrDefault()
                ?? throw new FormatException("no operation element in soapenv:Envelope/soapenv:Body");
            op = call.Name.LocalName;
            if (!ops.TryGetValue(op, out var h) || call.Name.NamespaceName != $"http://{h.Ns}.ws.velnovan.com/")
                throw new FormatException($"unknown operation {call.Name}");
            Reply r;
            lock (sfcs) r = h.Run(call.Elements().FirstOrDefault() ?? new XElement("request"));
            var ret = new XElement("return", r.Extra, new XElement("code", r.Code), new XElement("message", r.Message));
            return (200, Envelope(new XElement(call.Name.Namespace + (op + "Response"), new XAttribute(XNamespace.Xmlns + "ns2", call.Name.Namespace), ret)),
                $"{op} key={r.Key} -> code={r.Code} {r.Message}");
        }
        catch (Exception ex)
        {
            var fault = new XElement(Soap + "Fault", new XElement("faultcode", "soapenv:Client"), new XElement("faultstring", ex.Message));
            return (500, Envelope(fault), $"{op} -> SOAP fault: {ex.Message}");
        }
    }

    static string Envelope(XElement content) =>
        new XElement(Soap + "Envelope", new XAttribute(XNamespace.Xmlns + "soapenv", Soap), new XElement(Soap + "Body", content)).ToString();

    static string F(XElement e, string name) => (e.Element(name)?.Value ?? "").Trim();
    static Reply Ok(string key, string message, params XElement[] extra) => new("0", message, key, extra);
    static Reply Fail(string code, string key, string message, params XElement[] extra) => new(code, message, key, extra);
    // The station an SFC is at: the operation, or the resource when no operation is configured.
    static string Where(XElement r) => F(r, "operation") is var o && o != "" ? o : F(r, "resource");
    static bool IsNum(string v) => double.TryParse(v, NumberStyles.Float, CultureInfo.InvariantCulture, out var d) && double.IsFinite(d);
    // A parameter is NG when its value is "NG" (any case), or its dataType is NUMBER and the value is not a number.
    static bool IsNg(XElement p) => F(p, "value").Equals("NG", StringComparison.OrdinalIgnoreCase)
        || F(p, "dataType").Equals("NUMBER", StringComparison.OrdinalIgnoreCase) && !IsNum(F(p, "value"));
    static string Pairs(IEnumerable<XElement> items, string name, string value) => string.Join(";", items.Select(p => $"{F(p, name)}={F(p, value)}"));

    static XElement[] State(Sfc s) =>
    [
        new("Status_BO", s.Status), new("Operation", s.Operation), new("resource", s.Resource), new("released", s.Released),
        new("dataCollected", s.Collected), new("qualityNg", s.Ng), new("lastData", s.Data),
        new("materials", string.Join(";", s.Materials)), new("completedAt", string.Join(";", s.Done)),
    ];

    Sfc Seen(string id) => sfcs.TryGetValue(id, out var s) ? s : sfcs[id] = new Sfc();

    // Runs next on a known SFC (checked in, if active is set); an empty or unknown SFC is refused.
    Reply With(string id, bool active, Func<Sfc, Reply> next) =>
        id == "" ? Fail("1", id, "SFC is empty")
        : !sfcs.TryGetValue(id, out var s) ? Fail("4", id, $"SFC {id} is unknown")
        : active && !s.Active ? Fail("3", id, $"SFC {id} is not checked in", State(s))
        : next(s);

    void Finish(Sfc s, XElement r)
    {
        if (Where(r) != "") s.Operation = Where(r);
        s.Done.Add(s.Operation);
        s.Active = false;
    }

    Reply Release(XElement r)
    {
        string qty = F(r, "sfcQty");
        int n = 1;
        if (qty != "" && (!int.TryParse(qty, out n) || n < 1 || n > 1000)) return Fail("1", "", $"sfcQty '{qty}' is not a number from 1 to 1000");
        bool start = F(r, "modeProcessSFC").StartsWith("MODE_START_SFC");
        var issued = new List<XElement>();
        while (issued.Count < n)
        {
            string id = $"MOM{DateTime.Now:yyMMdd}{++counter:D5}";
            if (sfcs.ContainsKey(id)) continue;
            sfcs[id] = new Sfc { Released = true, Active = start, Operation = Where(r), Resource = F(r, "resource") };
            issued.Add(new XElement("sfc", id));
        }
        return Ok(issued[^1].Value, $"released {n} SFC(s){(start ? " and started them" : "")}", issued.ToArray());
    }

    Reply CheckIn(XElement r, string id)
    {
        if (id == "") return Fail("1", id, "SFC is empty");
        var s = Seen(id);
        if (s.Done.Contains(Where(r))) return Fail("2", id, $"SFC {id} already completed at {Where(r)}", State(s));
        s.Active = true;
        s.Operation = Where(r);
        s.Resource = F(r, "resource");
        return Ok(id, $"SFC {id} checked in at {s.Operation}", State(s));
    }

    Reply Collect(XElement r)
    {
        string id = F(r, "sfc"), mode = F(r, "modeProcessSfc");
        if (mode == "MODE_START_SFC_PRE_DC" && CheckIn(r, id) is { Code: not "0" } refused) return refused;
        return With(id, true, s =>
        {
            var data = r.Elements("parametricDataArray").ToList();
            s.Data = Pairs(data, "name", "value");
            s.Collected = true;
            var ng = data.Where(IsNg).Select(p => F(p, "name")).ToList();
            s.Ng = ng.Count > 0;
            if (s.Ng) return Fail("13921", id, "quality NG: " + string.Join(",", ng), State(s));
            bool done = mode is "MODE_COMPLETE_SFC_POST_DC" or "MODE_PASS_SFC_POST_DC";
            if (done) Finish(s, r);
            return Ok(id, $"collected {data.Count} value(s){(done ? ", SFC completed" : "")}", State(s));
        });
    }

    Reply Assemble(XElement r)
    {
        string id = F(r, "sfc");
        var items = r.Elements("inventoryArray").ToList();
        if (id == "") return Fail("1", id, "SFC is empty");
        if (items.Count == 0 || items.Any(i => F(i, "inventory") == "")) return Fail("1", id, "inventory is empty");
        var s = Seen(id);
        foreach (var i in items)
        {
            string inv = F(i, "inventory");
            s.Materials.Add((inv + " " + Pairs(i.Elements("assemblyDataFields"), "attribute", "value")).Trim());
            (assembledTo.TryGetValue(inv, out var users) ? users : assembledTo[inv] = new()).Add(id);
        }
        return Ok(id, $"assembled {string.Join(",", items.Select(i => F(i, "inventory")))} to {id}", State(s));
    }

    Reply CheckInventory(string sfc, List<string> inventory)
    {
        string key = string.Join(",", inventory);
        if (inventory.Count == 0 || inventory.Contains("")) return Fail("1", key, "inventory is empty");
        var taken = inventory.Where(i => assembledTo.TryGetValue(i, out var u) && u.Any(x => x != sfc))
            .Select(i => $"{i} (assembled to {string.Join("/", assembledTo[i])})").ToList();
        return taken.Count > 0 ? Fail("5", key, "already assembled to another SFC: " + string.Join(", ", taken))
            : Ok(key, $"{inventory.Count} inventory id(s) free");
    }

    // K-value check: each cell is OK unless its id is empty (1) or one of its values is not a number
    // (13921). The overall code is 1 if any cell has 1, else 13921 if any cell is NG, else 0.
    Reply KCheck(XElement r)
    {
        var cells = r.Elements("inventoryList").ToList();
        if (cells.Count == 0) return Fail("1", "", "no inventoryList");
        string code = "0";
        var results = new List<XElement>();
        foreach (var c in cells)
        {
            string id = F(c, "inventoryId");
            var bad = c.Elements("inventoryDatalist").Where(d => !IsNum(F(d, "value"))).Select(d => F(d, "name")).ToList();
            string cellCode = id == "" ? "1" : bad.Count > 0 ? "13921" : "0";
            if (cellCode == "1" || code == "0") code = cellCode;
            results.Add(new XElement("responseList", new XElement("inventoryId", id), new XElement("code", cellCode),
                new XElement("message", id == "" ? "inventoryId is empty" : bad.Count > 0 ? "K value not a number: " + string.Join(",", bad) : "OK")));
        }
        int ok = results.Count(x => x.Element("code").Value == "0");
        return new Reply(code, $"{ok} of {cells.Count} cell(s) OK", string.Join(",", cells.Select(c => F(c, "inventoryId"))), results.ToArray());
    }

    // Label fields: TEXT1 the SFC, TEXT2 its current operation, TEXT3 the requested item; TEXT9/14/16 are
    // customer label codes derived from the SFC.
    Reply Label(XElement r)
    {
        string id = F(r, "sfcList"), item = F(r, "item") is var i && i != "" ? i : "-";
        return With(id, false, s =>
        {
            var fields = new[] { ("TEXT1", id, "#SFC"), ("TEXT2", s.Operation != "" ? s.Operation : "-", "#OPERATION"), ("TEXT3", item, "#ITEM"),
                ("TEXT9", "C9-" + id, "#CUSTOMER"), ("TEXT14", "C14-" + id, "#CUSTOMER"), ("TEXT16", "C16-" + id, "#CUSTOMER") };
            var list = new XElement("responseList", new XElement("code", "0"), new XElement("message", "OK"),
                new XElement("templateVersion", F(r, "Y") != "" ? F(r, "Y") : "1"), new XElement("sfc", id), new XElement("sysPn", item),
                fields.Select(f => new XElement("labelListArray", new XElement("field", f.Item1), new XElement("value", f.Item2), new XElement("formula", f.Item3))));
            return Ok(id, $"{fields.Length} label field(s)", list);
        });
    }

    Reply Inspect(XElement r)
    {
        string res = F(r, "resource");
        if (res == "") return Fail("1", res, "resource is empty");
        var data = r.Elements("parametricDataArray").ToList();
        var sets = inspections.TryGetValue(res, out var old) ? old : inspections[res] = new();
        sets.Add(Pairs(data, "name", "value"));
        var ng = data.Where(IsNg).Select(p => F(p, "name")).ToList();
        return ng.Count > 0 ? Fail("13921", res, $"first article #{sets.Count} for {res} NG: " + string.Join(",", ng))
            : Ok(res, $"first article #{sets.Count} stored for {res}: {data.Count} value(s)");
    }
}
