// Stand-in for the TCP label printer: accepts connections and keeps what it receives.
// The MES side (017_MisDataSaveDate Analysis_MOM_Msg.ReceivePrintTask) sends one UTF-8 line
// "MARK|<template>|<productCode>,<printDate>" per connection and reads no reply, so nothing is sent back.
// Usage: Printer [--port 19100] [--out printer-received.txt]
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

int port = 19100;
string outFile = "printer-received.txt";
for (int i = 0; i < args.Length; i++)
{
    if (args[i] == "--port" && i + 1 < args.Length) port = int.Parse(args[++i]);
    else if (args[i] == "--out" && i + 1 < args.Length) outFile = args[++i];
    else { Console.Error.WriteLine("usage: Printer [--port 19100] [--out printer-received.txt]"); return 2; }
}
outFile = Path.GetFullPath(outFile);
Directory.CreateDirectory(Path.GetDirectoryName(outFile)!);
File.AppendAllText(outFile, "");   // the file is there before the first label
var fileLock = new object();
int lastWriter = 0;   // connection that wrote last; a different one starts on a new line
bool fileEndsWithNewline = true;
if (File.Exists(outFile) && new FileInfo(outFile).Length > 0)
    using (var f = File.OpenRead(outFile)) { f.Seek(-1, SeekOrigin.End); fileEndsWithNewline = f.ReadByte() == '\n'; }
var listener = new TcpListener(IPAddress.Loopback, port);
listener.Start();
Console.WriteLine($"printer stub listening on 127.0.0.1:{port}, writing to {outFile}");
int connections = 0;

while (true)
{
    TcpClient client = await listener.AcceptTcpClientAsync();
    int id = Interlocked.Increment(ref connections);
    _ = Task.Run(() => Serve(client, id));
}

void Serve(TcpClient client, int id)
{
    string peer = client.Client.RemoteEndPoint?.ToString() ?? "?";
    Console.WriteLine($"{DateTime.Now:HH:mm:ss.fff} #{id} connected from {peer}");
    var decoder = new UTF8Encoding(false).GetDecoder();   // keeps multi-byte characters split across reads
    var buf = new byte[8192];
    var chars = new char[8193];
    long total = 0;
    try
    {
        using (client)
        {
            var stream = client.GetStream();
            int n;
            while ((n = stream.Read(buf, 0, buf.Length)) > 0)
            {
                total += n;
                int c = decoder.GetChars(buf, 0, n, chars, 0, false);
                if (c > 0) Append(id, new string(chars, 0, c));
            }
        }
    }
    catch (Exception e) { Console.WriteLine($"{DateTime.Now:HH:mm:ss.fff} #{id} error: {e.Message}"); }
    int tail = decoder.GetChars(buf, 0, 0, chars, 0, true);   // flush an incomplete trailing sequence
    if (tail > 0) Append(id, new string(chars, 0, tail));
    lock (fileLock) if (lastWriter == id && !fileEndsWithNewline) Append(id, "\n");   // one job per line
    Console.WriteLine($"{DateTime.Now:HH:mm:ss.fff} #{id} closed from {peer}, {total} bytes received");
}

// Opened, written, flushed and closed per read. The only bytes added to what was received are the
// newlines that keep each connection's data on its own line(s).
void Append(int id, string text)
{
    lock (fileLock)
    {
        if (lastWriter != id && !fileEndsWithNewline) text = "\n" + text;
        File.AppendAllText(outFile, text, new UTF8Encoding(false));
        lastWriter = id;
        fileEndsWithNewline = text[^1] == '\n';
    }
}
